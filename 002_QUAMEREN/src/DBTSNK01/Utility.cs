/*
 * Converts bank status files into XML, and builds comma-separated, quoted payment records from XML
 * payment nodes. ConvertStatusFile splits the status text into lines and checks that the first
 * field of the first line is the KOMMAMFB marker. It then records a header through CreateHeader
 * and one entry per line through CreateLine in the static dbts model, and loads the serialized
 * model into the caller's XmlDocument. Each Create...Tranfer or Create...Transfer method reads
 * named child elements of one payment node and overwrites strBetaling with a whole record: a
 * quoted record type followed by fields of the form ,"value". The record builders share three
 * helpers: TrimPostnrBy joins postcode and town, Left truncates, and FormatDate reorders yyyyMMdd
 * dates into ddMMyyyy.
 */
using QUAMEREN;
using QUAMEREN.Common;
using QUAMEREN.Models;
using System;
using System.Linq;
using System.Xml;

namespace DBTSNK01
{
    /// <summary>
    /// Static helper class. The status-file methods share the dbts field. The record builders keep
    /// no state of their own and depend only on the node they are given.
    /// </summary>
    class Utility
    {
        /// <summary>
        /// Model filled during one ConvertStatusFile call. CreateHeader appends the header to its
        /// Lines, and CreateLine finds that header again as the last element of Lines.
        /// ConvertStatusFile replaces the model at the start of each call, so CreateHeader and
        /// CreateLine only work on the current file after that reset.
        /// </summary>
        static DBTS dbts;
        /// <summary>
        /// Returns true when the whole file converts. On an empty file, a wrong first field or a
        /// line with too few fields it throws instead of returning false. On success, LoadXml
        /// replaces whatever the passed document held before with the serialized dbts.
        /// </summary>
        internal static bool ConvertStatusFile(string statusFile, ref XmlDocument resultXml)
        {
            // A fresh model per call, so header and entries from an earlier file are not added to
            // this one.
            dbts = new DBTS();
            // Splitting on both CR and LF and dropping empty entries gives one entry per line
            // whether lines end in CRLF, LF or CR, and removes blank lines. A line holding only
            // spaces is kept, and it has too few fields for the lookups in CreateLine.
            var lines = statusFile.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // Empty input, or input made only of line breaks, gives no entries and goes to the
            // exception branch.
            if (lines != null && lines.Count() > 0)
            {
                //first line is a header
                var headerLine = lines[0].Split(',');
                // Quotes are stripped before the comparison, so a marker written inside double
                // quotes still matches.
                RemoveUnwantedCharacters(ref headerLine);
                // Only the first header field is checked, and case is ignored. Any other value
                // aborts the conversion before anything is added to dbts.
                if (!headerLine[0].Equals("KOMMAMFB", StringComparison.OrdinalIgnoreCase))
                {
                    // wrong filetype
                    throw new Exception("Wrong format detected");
                }
                // The header must be added before the loop, because CreateLine throws when
                // dbts.Lines has no element to attach entries to.
                CreateHeader(headerLine);
                // The loop starts at lines[0], so every line of the array, the first included,
                // goes through CreateLine, and each needs at least ten comma-separated fields.
                foreach (string line in lines)
                {
                    CreateLine(line);
                }
                // Serializer.Serialize turns the model with its header and entries into an XML
                // string, which LoadXml parses into the caller's document.
                resultXml.LoadXml(Serializer.Serialize(dbts));

                return true;
            }
            else
                throw new Exception("File contains no entries");
            
        }

        /// <summary>
        /// Builds the single header record from the already unquoted header fields. The array needs
        /// at least four fields, or line[3] throws IndexOutOfRangeException.
        /// </summary>
        private static void CreateHeader(string[] line)
        {
            BankExportData headerData = new BankExportData(true);
            headerData.RecordType = QUAMEREN.Models.Enum.RecordType.Status;
            headerData.RecordSubType = QUAMEREN.Models.Enum.RecordSubType.Header;
            // MessageId takes the fourth field and falls back to the second when the fourth is
            // empty. For example, fields KOMMAMFB,A1,x, split into four values with an empty
            // fourth, so MessageId becomes A1.
            headerData.MessageId = line[3];
            if (string.IsNullOrEmpty(headerData.MessageId))
                headerData.MessageId = line[1];
            dbts.Lines.Add(headerData);
        }
        /// <summary>
        /// Turns one status line into a Line record and attaches it to the header's Entries rather
        /// than to dbts.Lines, so Lines keeps holding only the header.
        /// </summary>
        private static void CreateLine(string line)
        {
            // LastOrDefault picks the header added by CreateHeader. Entries go into that header's
            // own list, so the last element of Lines stays the header for every line of the file.
            var activeHeader = dbts.Lines.LastOrDefault();
            // Guards against a call to CreateLine before CreateHeader has run for the current
            // dbts.
            if (activeHeader == null)
            {
                throw new Exception("No header found");
            }

            // Plain comma split. A quoted value that itself contains a comma is cut into two
            // fields, which moves every later index up by one.
            var splitedLine = line.Split(',');
            // Quotes are removed after splitting, so the stored values carry no quote characters.
            RemoveUnwantedCharacters(ref splitedLine);

            BankExportData bankExportData = new BankExportData(false);
            bankExportData.RecordType = QUAMEREN.Models.Enum.RecordType.Status;
            bankExportData.RecordSubType = QUAMEREN.Models.Enum.RecordSubType.Line;
            // Field positions are fixed: 1 is the message id, 2 the creation time, 4 the own
            // reference, 8 the status code and 9 the optional message text. A line with fewer than
            // ten fields throws IndexOutOfRangeException at one of these lookups.
            bankExportData.StatusCode = splitedLine[8];
            bankExportData.MessageId = splitedLine[1];
            // The creation time is expected as yyyyMMddHHmm, twelve digits. The parsing itself,
            // and what happens on a bad value, is left to
            // CommonTools.ParseSpecificDateStringToInvariantCulture.
            bankExportData.CreatedDate = CommonTools.ParseSpecificDateStringToInvariantCulture(splitedLine[2], "yyyyMMddHHmm");
            bankExportData.OwnReference = splitedLine[4];
            // A text entry is added only when field 9 has content, so a line without a message
            // adds nothing to BankExportTexts.
            if (!string.IsNullOrEmpty(splitedLine[9]))
            {
                var text = new BankExportDataText()
                {
                    Type = QUAMEREN.Models.Enum.BankExportDataTextType.Message,
                    Text = splitedLine[9]
                };
                bankExportData.BankExportTexts.Add(text);
            }
            // The header's Entries collects every status line of the file in file order.
            activeHeader.Entries.Add(bankExportData);
        }

        /// <summary>
        /// Strips every double-quote character from each element in place, both around a value and
        /// inside it, so a doubled quote inside a value is removed as well.
        /// </summary>
        private static void RemoveUnwantedCharacters(ref string[] lines)
        {
            for (int i = 0; i < lines.Count(); i++)
            {
                string line = lines[i];
                line = line.Replace("\"", String.Empty);                             //fjerne "-tegn
                lines[i] = line;
            }
        }
        /// <summary>
        /// Writes a domestic account transfer. The receiver field is taken from the first non-empty
        /// element in the order Modtagerbankkontonr, CPRnr, Pnr, SEnr, MobilePaynr, with an NKV+
        /// value as the fallback. Kanal then sets strKanal, which later decides whether receiver
        /// reference, customer number, document reference, advice texts and sender address are
        /// filled or left blank. Every element read without a null check must exist in objNode: the
        /// indexer returns null for a missing child, and .InnerText on it throws.
        /// </summary>
        internal static void CreateDomesticAccountTransfer(ref string strBetaling, ref XmlNode objNode)
        {
            // Each field is appended as strComma + value + chrQuote, which gives ,"value", so the
            // record reads "CMBO","...","..." with every value copied as it is between the quotes.
            // All the builders below use this same scheme.
            string strComma = "," + char.ConvertFromUtf32(34);
            string chrQuote = char.ConvertFromUtf32(34);

            // Stays empty unless Kanal is UKA, ULA or UUA. An empty strKanal takes the non-UKA and
            // non-ULA side of every later check.
            string strKanal = "";

            //CMB0 blank record
            strBetaling = chrQuote + "CMBO" + chrQuote;
            //Afsender konto
            strBetaling = strBetaling + strComma + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + chrQuote;
            //Modtagerkonto
            if (objNode["Modtagerbankkontonr"].InnerText != "")
            {
                // Kontonummer angivet
                strBetaling = strBetaling + strComma + objNode["Modtagerbankregnr"].InnerText + objNode["Modtagerbankkontonr"].InnerText + chrQuote;
            }
            else if (objNode["CPRnr"].InnerText != "")
            {
                //CPR nummer angivet
                strBetaling = strBetaling + strComma + "NKC+" + objNode["CPRnr"].InnerText + chrQuote;
            }
            else if (objNode["Pnr"].InnerText != "")
            {
                // PBS betales ind nummer
                strBetaling = strBetaling + strComma + "NKP+" + objNode["Modtagernummer"].InnerText + "/" + objNode["Pnr"].InnerText + chrQuote;
            }
            else if (objNode["SEnr"].InnerText != "")
            {
                // betales ind nummer, eller nkindbetalingskortnr
                if (objNode["Modtagernummer"].InnerText != "")
                    strBetaling = strBetaling + strComma + "NKR+" + objNode["Modtagernummer"].InnerText + "/" + objNode["SEnr"].InnerText + chrQuote;
                else
                    strBetaling = strBetaling + strComma + "NKS+" + objNode["SEnr"].InnerText + chrQuote;
            }
            else if (objNode["MobilePaynr"] != null && objNode["MobilePaynr"].InnerText != "")
            {
                // MobilePay Nr
                strBetaling = strBetaling + strComma + "MPO+" + objNode["MobilePaynr"].InnerText + chrQuote;
            }
            else
            {
                // Udbetaling til Giro/check
                strBetaling = strBetaling + strComma + "NKV+" + objNode["Modtagernummer"].InnerText + chrQuote;
            }
            //Beløb
            strBetaling = strBetaling + strComma + objNode["Belob"].InnerText + chrQuote;
            //Betalingsdato
            strBetaling = strBetaling + strComma + FormatDate(objNode["Betalingsdato"].InnerText) + chrQuote;
            //Valuta
            strBetaling = strBetaling + strComma + objNode["Valutakode"].InnerText + chrQuote;
            //Udbetalingsmetode
            strBetaling = strBetaling + strComma + objNode["Kanal2"].InnerText + chrQuote;
            //Betalingskanal
            switch (objNode["Kanal"].InnerText)
            {
                // Each known channel writes one letter and remembers the channel. A Kanal outside
                // these three adds no field here, so the record has one field fewer from this
                // point on.
                case "UKA":
                    //Giro
                    strKanal = "UKA";
                    strBetaling = strBetaling + strComma + "N" + chrQuote;
                    break;
                case "ULA":
                    // check
                    strKanal = "ULA";
                    strBetaling = strBetaling + strComma + "S" + chrQuote;
                    break;
                case "UUA":
                    // udenlandsk
                    strKanal = "UUA";
                    strBetaling = strBetaling + strComma + "U" + chrQuote;
                    break;
            }

            //Klarering [Land, kode]
            strBetaling = strBetaling + strComma + chrQuote;
            //minclassification
            strBetaling = strBetaling + strComma + chrQuote;
            //okebv
            strBetaling = strBetaling + strComma + chrQuote;
            //Valør
            strBetaling = strBetaling + strComma + chrQuote;
            //Afsenderadvis
            strBetaling = strBetaling + strComma + objNode["Afsenderadvis"].InnerText + chrQuote;
            //Afsendertekst?
            strBetaling = strBetaling + strComma + chrQuote;
            //Modtagertekst
            strBetaling = strBetaling + strComma + chrQuote;
            //TekstType1
            strBetaling = strBetaling + strComma + chrQuote;
            //TekstType2
            strBetaling = strBetaling + strComma + chrQuote;
            //Feltnr23
            strBetaling = strBetaling + strComma + chrQuote;
            //Feltnr24
            strBetaling = strBetaling + strComma + chrQuote;
            //Afsenderreference maam være max 24 char
            strBetaling = strBetaling + strComma + objNode["Afsenderreference"].InnerText + chrQuote;

            // Hvis Giro/Check tekst
            //Modtagernavn Max 24 char
            strBetaling = strBetaling + strComma + Left(objNode["Modtagernavn"].InnerText, 24) + chrQuote;
            // The receiver reference position is written blank only for ULA. UKA, UUA and an
            // unlisted channel all carry Modtagerreference.
            if (strKanal != "ULA")
            {
                //Modtagerreference 
                strBetaling = strBetaling + strComma + objNode["Modtagerreference"].InnerText + chrQuote;
            }
            else
            {
                strBetaling = strBetaling + strComma + chrQuote;
            }
            //Modtagervej
            strBetaling = strBetaling + strComma + chrQuote;
            //Modtagerpostby
            strBetaling = strBetaling + strComma + chrQuote;
            //ubkundenummer
            if (strKanal != "UKA")
            {
                // Customer number and document reference are left blank only for UKA; two fields
                // are written either way.
                strBetaling = strBetaling + strComma + objNode["Afsenderkundenummer"].InnerText + chrQuote;
                strBetaling = strBetaling + strComma + objNode["Dokumentreference"].InnerText + chrQuote;
            }
            else
            {
                strBetaling = strBetaling + strComma + chrQuote;
                strBetaling = strBetaling + strComma + chrQuote;
            }

            //Advisering
            XmlNodeList Tekst;
            XmlNode TekstElement;
            int i;

            //Advisering
            if (strKanal != "UKA")
            {
                // Advisering must exist for every channel except UKA, or the indexer returns null
                // and SelectNodes throws. SelectNodes("Tekst") returns the direct Tekst children
                // in document order, one field each.
                Tekst = objNode["Advisering"].SelectNodes("Tekst");
                if (Tekst.Count > 0)
                {
                    i = 0;
                    do
                    {
                        TekstElement = Tekst.Item(i);
                        strBetaling = strBetaling + strComma + TekstElement.InnerText + chrQuote;
                        i = i + 1;
                    } while (i < Tekst.Count);
                    // Pads the advice area to 41 fields. For example, 3 texts are followed by 38
                    // blanks. With 41 or more texts no blanks are added, and the record grows by
                    // the extra texts.
                    if (Tekst.Count < 41)
                    {
                        i = 0;
                        do
                        {
                            strBetaling = strBetaling + strComma + chrQuote;
                            i = i + 1;
                        } while (i < 41 - Tekst.Count);
                    }
                }
                else
                {
                    // No texts: all 41 advice fields are blank.
                    i = 0;
                    do
                    {
                        strBetaling = strBetaling + strComma + chrQuote;
                        i = i + 1;
                    } while (i < 41);
                }
            }
            else
            {
                // UKA records never carry advice texts, only 41 blank fields, so the later fields
                // keep the same positions as for the other channels.
                i = 0;
                do
                {
                    strBetaling = strBetaling + strComma + chrQuote;
                    i = i + 1;
                } while (i < 41);
            }
            //Afsendernavn:Adresse
            if (strKanal != "UKA")
            {
                strBetaling = strBetaling + strComma + objNode["Afsender1"].InnerText + chrQuote;
                strBetaling = strBetaling + strComma + objNode["Afsender2"].InnerText + chrQuote;
                strBetaling = strBetaling + strComma + objNode["Afsender3"].InnerText + chrQuote;
                strBetaling = strBetaling + strComma + objNode["Afsender4"].InnerText + chrQuote;
                // TrimPostnrBy joins postcode and town into one field.
                strBetaling = strBetaling + strComma + TrimPostnrBy(objNode["Afsenderpostnr"].InnerText, objNode["Afsenderby"].InnerText) + chrQuote;
            }
            else
            {
                i = 0;
                do
                {
                    strBetaling = strBetaling + strComma + chrQuote;
                    i = i + 1;
                } while (i < 5);
            }

            // Eight fixed blank fields between the sender address and the trailing insert date,
            // CPR, technical reference and receipt request.
            i = 0;
            do
            {
                strBetaling = strBetaling + strComma + chrQuote;
                i = i + 1;
            } while (i < 8);

            //insertdato
            strBetaling = strBetaling + strComma + chrQuote;
            //CPR
            strBetaling = strBetaling + strComma + chrQuote;
            //Unik 
            strBetaling = strBetaling + strComma + objNode["TekniskReference"].InnerText + chrQuote;
            // Status
            strBetaling = strBetaling + strComma + objNode["KvitteringsAnmodning"].InnerText + chrQuote;
        }
        /// <summary>
        /// Writes a domestic payment-form record. The receiver field is IK followed by
        /// Kreditornummer. Kanal drives three choices: a J flag for 01, 73 and 75, advice texts for
        /// 01, 41, 73 and 75, and the sender address for 01, 41 and 73 only. Kanal is also copied
        /// unchanged into the old payout-method position.
        /// </summary>
        internal static void CreateDomesticPaymentformTransfer(ref string strBetaling, ref XmlNode objNode)
        {
            // Same scheme as the other builders: every field is appended as ,"value".
            string strComma = "," + char.ConvertFromUtf32(34);
            string chrQuote = char.ConvertFromUtf32(34);

            //CMB0 blank record
            strBetaling = chrQuote + "CMBO" + chrQuote;
            //Afsender konto
            strBetaling = strBetaling + strComma + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + chrQuote;
            //Modtagerkonto
            strBetaling = strBetaling + strComma + "IK" + objNode["Kreditornummer"].InnerText + chrQuote;
            //Beløb
            strBetaling = strBetaling + strComma + objNode["Belob"].InnerText + chrQuote;
            //Betalingsdato
            strBetaling = strBetaling + strComma + FormatDate(objNode["Betalingsdato"].InnerText) + chrQuote;
            //Valuta
            strBetaling = strBetaling + strComma + chrQuote;
            //Udbetalingsmetode
            strBetaling = strBetaling + strComma + chrQuote;
            //Betalingskanal
            if (objNode["Kanal"].InnerText == "01" || objNode["Kanal"].InnerText == "73" || objNode["Kanal"].InnerText == "75")
            {
                // Faktura hvis 01, 73, 75
                strBetaling = strBetaling + strComma + "J" + chrQuote;
            }
            else
            {
                // Any other Kanal writes an empty flag field, so this position exists whatever
                // Kanal holds.
                strBetaling = strBetaling + strComma + chrQuote;
            }
            //Klarering [Land, kode]
            strBetaling = strBetaling + strComma + chrQuote;
            //minclassification
            strBetaling = strBetaling + strComma + chrQuote;
            //okebv
            strBetaling = strBetaling + strComma + chrQuote;
            //Valør
            strBetaling = strBetaling + strComma + chrQuote;
            //Afsenderadvis
            strBetaling = strBetaling + strComma + objNode["Afsenderadvis"].InnerText + chrQuote;
            //Afsendertekst?
            strBetaling = strBetaling + strComma + chrQuote;
            //Modtagertekst
            strBetaling = strBetaling + strComma + chrQuote;
            //TekstType1
            strBetaling = strBetaling + strComma + chrQuote;
            //TekstType2
            strBetaling = strBetaling + strComma + chrQuote;
            //Feltnr23
            strBetaling = strBetaling + strComma + chrQuote;
            //Feltnr24
            strBetaling = strBetaling + strComma + chrQuote;
            //Afsenderreference maam være max 24 char
            strBetaling = strBetaling + strComma + objNode["Afsenderreference"].InnerText + chrQuote;

            //Modtagernavn Max 24 char
            strBetaling = strBetaling + strComma + Left(objNode["Modtagernavn"].InnerText, 24) + chrQuote;
            //Modtagerreference 
            strBetaling = strBetaling + strComma + chrQuote;
            //udbetalingsmetode gammelt felt
            strBetaling = strBetaling + strComma + objNode["Kanal"].InnerText + chrQuote;
            // debitoridentifikation
            strBetaling = strBetaling + strComma + objNode["Debitoridentifikation"].InnerText + chrQuote;
            //Modtagervej
            strBetaling = strBetaling + strComma + chrQuote;
            //Modtagerpostby
            strBetaling = strBetaling + strComma + chrQuote;

            // i still holds its value after the advice block, so the check below only pads when
            // that block was skipped. Either way, the advice area ends up 41 fields
            // wide.
            int i = 0;
            //Advisering
            if (objNode["Kanal"].InnerText == "01" || objNode["Kanal"].InnerText == "41" || objNode["Kanal"].InnerText == "73" || objNode["Kanal"].InnerText == "75")
            {
                XmlNodeList Tekst;
                XmlNode TekstElement;
                // Advisering is read only for these four channels, and for them it must be
                // present.
                Tekst = objNode["Advisering"].SelectNodes("Tekst");
                if (Tekst.Count > 0)
                {
                    i = 0;
                    do
                    {
                        TekstElement = Tekst.Item(i);
                        strBetaling = strBetaling + strComma + TekstElement.InnerText + chrQuote;
                        i = i + 1;
                    } while (i < Tekst.Count);
                    // The fill loop counts on from Tekst.Count to 41, so i ends at 41 and the
                    // check after the block adds nothing. For example, 5 texts are followed by 36
                    // blanks.
                    if (Tekst.Count < 41)
                    {
                        // Fill
                        i = Tekst.Count;
                        do
                        {
                            strBetaling = strBetaling + strComma + chrQuote;
                            i = i + 1;
                        } while (i < 41);
                    }
                }
                else
                {
                    // No texts: 41 blanks, and i ends at 41.
                    i = 0;
                    do
                    {
                        strBetaling = strBetaling + strComma + chrQuote;
                        i = i + 1;
                    } while (i < 41);
                }
            }

            if (i < 41)
            {
                do
                {
                    strBetaling = strBetaling + strComma + chrQuote;
                    i = i + 1;
                } while (i < 41);
            }
            //Afsendernavn:Adresse
            if (objNode["Kanal"].InnerText == "01" || objNode["Kanal"].InnerText == "41" || objNode["Kanal"].InnerText == "73")
            {
                // Kanal 75 gets advice texts but not the sender address; it falls through to the
                // five blanks below.
                strBetaling = strBetaling + strComma + objNode["Afsender1"].InnerText + chrQuote;
                strBetaling = strBetaling + strComma + objNode["Afsender2"].InnerText + chrQuote;
                strBetaling = strBetaling + strComma + objNode["Afsender3"].InnerText + chrQuote;
                strBetaling = strBetaling + strComma + objNode["Afsender4"].InnerText + chrQuote;
                strBetaling = strBetaling + strComma + TrimPostnrBy(objNode["Afsenderpostnr"].InnerText, objNode["Afsenderby"].InnerText) + chrQuote;
            }
            else
            {
                // Five blanks stand in for the four sender lines and the postcode/town field.
                i = 0;
                do
                {
                    strBetaling = strBetaling + strComma + chrQuote;
                    i = i + 1;
                } while (i < 5);
            }

            // Eight trailing blanks, as in the account transfer record.
            i = 0;
            do
            {
                strBetaling = strBetaling + strComma + chrQuote;
                i = i + 1;
            } while (i < 8);

            //insertdato
            strBetaling = strBetaling + strComma + chrQuote;
            //CPR
            strBetaling = strBetaling + strComma + chrQuote;
            //Unik 
            strBetaling = strBetaling + strComma + objNode["TekniskReference"].InnerText + chrQuote;
            // Status
            strBetaling = strBetaling + strComma + objNode["KvitteringsAnmodning"].InnerText + chrQuote;
        }
        /// <summary>
        /// Builds the same field sequence and Kanal rules as CreateDomesticPaymentformTransfer: IK
        /// plus Kreditornummer as the receiver, a J flag for 01, 73 and 75, advice for 01, 41, 73
        /// and 75, and the sender address for 01, 41 and 73. The two bodies are separate copies, so
        /// a change to one layout is not carried into the other.
        /// </summary>
        internal static void CreateDomesticErhvervsserviceTransfer(ref string strBetaling, ref XmlNode objNode)
        {
            // Same ,"value" field scheme as the other builders.
            string strComma = "," + char.ConvertFromUtf32(34);
            string chrQuote = char.ConvertFromUtf32(34);

            //CMB0 blank record
            strBetaling = chrQuote + "CMBO" + chrQuote;
            //Afsender konto
            strBetaling = strBetaling + strComma + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + chrQuote;
            //Modtagerkonto
            strBetaling = strBetaling + strComma + "IK" + objNode["Kreditornummer"].InnerText + chrQuote;
            //Beløb
            strBetaling = strBetaling + strComma + objNode["Belob"].InnerText + chrQuote;
            //Betalingsdato
            strBetaling = strBetaling + strComma + FormatDate(objNode["Betalingsdato"].InnerText) + chrQuote;
            //Valuta
            strBetaling = strBetaling + strComma + chrQuote;
            //Udbetalingsmetode
            strBetaling = strBetaling + strComma + chrQuote;
            //Betalingskanal
            if (objNode["Kanal"].InnerText == "01" || objNode["Kanal"].InnerText == "73" || objNode["Kanal"].InnerText == "75")
            {
                // Faktura hvis 01, 73, 75
                strBetaling = strBetaling + strComma + "J" + chrQuote;
            }
            else
            {
                // Kanal values other than 01, 73 and 75 still write one empty flag field.
                strBetaling = strBetaling + strComma + chrQuote;
            }
            //Klarering [Land, kode]
            strBetaling = strBetaling + strComma + chrQuote;
            //minclassification
            strBetaling = strBetaling + strComma + chrQuote;
            //okebv
            strBetaling = strBetaling + strComma + chrQuote;
            //Valør
            strBetaling = strBetaling + strComma + chrQuote;
            //Afsenderadvis
            strBetaling = strBetaling + strComma + objNode["Afsenderadvis"].InnerText + chrQuote;
            //Afsendertekst?
            strBetaling = strBetaling + strComma + chrQuote;
            //Modtagertekst
            strBetaling = strBetaling + strComma + chrQuote;
            //TekstType1
            strBetaling = strBetaling + strComma + chrQuote;
            //TekstType2
            strBetaling = strBetaling + strComma + chrQuote;
            //Feltnr23
            strBetaling = strBetaling + strComma + chrQuote;
            //Feltnr24
            strBetaling = strBetaling + strComma + chrQuote;
            //Afsenderreference maam være max 24 char
            strBetaling = strBetaling + strComma + objNode["Afsenderreference"].InnerText + chrQuote;

            //Modtagernavn Max 24 char
            strBetaling = strBetaling + strComma + Left(objNode["Modtagernavn"].InnerText, 24) + chrQuote;
            //Modtagerreference 
            strBetaling = strBetaling + strComma + chrQuote;
            //udbetalingsmetode gammelt felt
            strBetaling = strBetaling + strComma + objNode["Kanal"].InnerText + chrQuote;
            // debitoridentifikation
            strBetaling = strBetaling + strComma + objNode["Debitoridentifikation"].InnerText + chrQuote;
            //Modtagervej
            strBetaling = strBetaling + strComma + chrQuote;
            //Modtagerpostby
            strBetaling = strBetaling + strComma + chrQuote;

            // The advice block and the check after it share i. When texts are written, i ends at
            // 41, or at the text count if that is larger. When the block is skipped, i stays 0, so
            // only that case is padded to 41 blanks below.
            int i = 0;
            //Advisering
            if (objNode["Kanal"].InnerText == "01" || objNode["Kanal"].InnerText == "41" || objNode["Kanal"].InnerText == "73" || objNode["Kanal"].InnerText == "75")
            {
                XmlNodeList Tekst;
                XmlNode TekstElement;
                // Advisering must be present for Kanal 01, 41, 73 and 75.
                Tekst = objNode["Advisering"].SelectNodes("Tekst");
                if (Tekst.Count > 0)
                {
                    i = 0;
                    do
                    {
                        TekstElement = Tekst.Item(i);
                        strBetaling = strBetaling + strComma + TekstElement.InnerText + chrQuote;
                        i = i + 1;
                    } while (i < Tekst.Count);
                    if (Tekst.Count < 41)
                    {
                        // Fill
                        i = Tekst.Count;
                        do
                        {
                            strBetaling = strBetaling + strComma + chrQuote;
                            i = i + 1;
                        } while (i < 41);
                    }
                }
                else
                {
                    // No texts: 41 blanks.
                    i = 0;
                    do
                    {
                        strBetaling = strBetaling + strComma + chrQuote;
                        i = i + 1;
                    } while (i < 41);
                }
            }

            // With more than 41 texts, i is above 41 and nothing is added here. Otherwise the
            // advice area is already 41 wide, or it is filled here from zero.
            if (i < 41)
            {
                do
                {
                    strBetaling = strBetaling + strComma + chrQuote;
                    i = i + 1;
                } while (i < 41);
            }
            //Afsendernavn:Adresse
            if (objNode["Kanal"].InnerText == "01" || objNode["Kanal"].InnerText == "41" || objNode["Kanal"].InnerText == "73")
            {
                // Only 01, 41 and 73 carry the sender lines; 75 and the other channels get five
                // blanks.
                strBetaling = strBetaling + strComma + objNode["Afsender1"].InnerText + chrQuote;
                strBetaling = strBetaling + strComma + objNode["Afsender2"].InnerText + chrQuote;
                strBetaling = strBetaling + strComma + objNode["Afsender3"].InnerText + chrQuote;
                strBetaling = strBetaling + strComma + objNode["Afsender4"].InnerText + chrQuote;
                strBetaling = strBetaling + strComma + TrimPostnrBy(objNode["Afsenderpostnr"].InnerText, objNode["Afsenderby"].InnerText) + chrQuote;
            }
            else
            {
                i = 0;
                do
                {
                    strBetaling = strBetaling + strComma + chrQuote;
                    i = i + 1;
                } while (i < 5);
            }

            // Eight fixed blanks before the insert date and CPR.
            i = 0;
            do
            {
                strBetaling = strBetaling + strComma + chrQuote;
                i = i + 1;
            } while (i < 8);

            //insertdato
            strBetaling = strBetaling + strComma + chrQuote;
            //CPR
            strBetaling = strBetaling + strComma + chrQuote;
            //Unik 
            strBetaling = strBetaling + strComma + objNode["TekniskReference"].InnerText + chrQuote;
            // Status
            strBetaling = strBetaling + strComma + objNode["KvitteringsAnmodning"].InnerText + chrQuote;
        }
        /// <summary>
        /// Writes a domestic giro record. The sender field is GIRO followed by Afsenderbankkontonr
        /// without the registration number, and the receiver is registration plus account number.
        /// Kanal ALM gives payout method A, while any other value, empty included, gives S. Advice
        /// texts are written only when Kanal2 is empty.
        /// </summary>
        internal static void CreateDomesticGiroTransfer(ref string strBetaling, ref XmlNode objNode)
        {
            string strComma = "," + char.ConvertFromUtf32(34);
            string chrQuote = char.ConvertFromUtf32(34);

            //CMB0 blank record
            strBetaling = chrQuote + "CMBO" + chrQuote;
            //Benyttes framtidig til Betalingsformularkode.
            strBetaling = strBetaling + strComma + "GIRO" + objNode["Afsenderbankkontonr"].InnerText + chrQuote;
            //Modtagerkonto
            strBetaling = strBetaling + strComma + objNode["Modtagerbankregnr"].InnerText + objNode["Modtagerbankkontonr"].InnerText + chrQuote;
            //Beløb
            strBetaling = strBetaling + strComma + objNode["Belob"].InnerText + chrQuote;
            //Betalingsdato
            strBetaling = strBetaling + strComma + FormatDate(objNode["Betalingsdato"].InnerText) + chrQuote;
            //Valuta
            strBetaling = strBetaling + strComma + chrQuote;
            //Udbetalingsmetode
            if (objNode["Kanal"].InnerText == "ALM")
            {
                // Almindelig 
                strBetaling = strBetaling + strComma + "A" + chrQuote;
            }
            else
            {
                //Sikret
                strBetaling = strBetaling + strComma + "S" + chrQuote;
            }
            //Betalingskanal
            strBetaling = strBetaling + strComma + chrQuote;
            //Klarering [Land, kode]
            strBetaling = strBetaling + strComma + chrQuote;
            //minclassification
            strBetaling = strBetaling + strComma + chrQuote;
            //okebv
            strBetaling = strBetaling + strComma + chrQuote;
            //Valør
            strBetaling = strBetaling + strComma + chrQuote;
            //Afsenderadvis
            strBetaling = strBetaling + strComma + objNode["Afsenderadvis"].InnerText + chrQuote;
            //Afsendertekst1
            strBetaling = strBetaling + strComma + chrQuote;
            //Modtagertekst1
            strBetaling = strBetaling + strComma + chrQuote;
            //TekstType1
            strBetaling = strBetaling + strComma + chrQuote;
            //TekstType2
            strBetaling = strBetaling + strComma + chrQuote;
            //Feltnr23
            strBetaling = strBetaling + strComma + chrQuote;
            //Feltnr24
            strBetaling = strBetaling + strComma + chrQuote;
            //Afsenderreference maam være max 24 char
            strBetaling = strBetaling + strComma + objNode["Afsenderreference"].InnerText + chrQuote;
            //Modtagernavn Max 24 char
            strBetaling = strBetaling + strComma + Left(objNode["Modtagernavn"].InnerText, 24) + chrQuote;
            //Modtagerreference 
            strBetaling = strBetaling + strComma + chrQuote;
            //udbetalingsmetode gammelt felt
            strBetaling = strBetaling + strComma + chrQuote;
            //debitoridentifikation
            strBetaling = strBetaling + strComma + chrQuote;
            //Modtagervej
            strBetaling = strBetaling + strComma + chrQuote;
            //Modtagerpostby
            strBetaling = strBetaling + strComma + chrQuote;

            // i doubles as the text counter and the start of the padding. After the texts it
            // equals their number, so the padding loop only fills what is left of 41.
            int i = 0;
            //Advisering
            if (objNode["Kanal2"].InnerText == "")
            {
                XmlNodeList Tekst;
                XmlNode TekstElement;
                Tekst = objNode["Advisering"].SelectNodes("Tekst");
                if (Tekst.Count > 0)
                {
                    // There is no separate fill loop here. For example, 2 texts leave i at 2, and
                    // the check below adds 39 blanks.
                    do
                    {
                        TekstElement = Tekst.Item(i);
                        strBetaling = strBetaling + strComma + TekstElement.InnerText + chrQuote;
                        i = i + 1;
                    } while (i < Tekst.Count);
                }
            }

            // Also covers a non-empty Kanal2: i is still 0, and all 41 advice fields become blank.
            if (i < 41)
            {
                do
                {
                    strBetaling = strBetaling + strComma + chrQuote;
                    i = i + 1;
                } while (i < 41);
            }

            // Thirteen blanks, equal to the five sender-address fields plus the eight blanks that
            // CreateDomesticAccountTransfer writes at this point.
            i = 0;
            do
            {
                strBetaling = strBetaling + strComma + chrQuote;
                i = i + 1;
            } while (i < 13);

            //insertdato
            strBetaling = strBetaling + strComma + chrQuote;
            //CPR
            strBetaling = strBetaling + strComma + chrQuote;
            //Unik 
            strBetaling = strBetaling + strComma + objNode["TekniskReference"].InnerText + chrQuote;
            // Status
            strBetaling = strBetaling + strComma + objNode["KvitteringsAnmodning"].InnerText + chrQuote;
        }
        /// <summary>
        /// Writes a domestic check record. The receiver field is the fixed word CHECK. Kanal UUA
        /// sets flag J (anything else gives N) and is also the only case that writes advice texts.
        /// Name, street and address lines go into the text-type fields, and the name is written
        /// again, cut to 24 characters, in the receiver-name position.
        /// </summary>
        internal static void CreateDomesticCheckTransfer(ref string strBetaling, ref XmlNode objNode)
        {
            string strComma = "," + char.ConvertFromUtf32(34);
            string chrQuote = char.ConvertFromUtf32(34);

            //CMB0 blank record
            strBetaling = chrQuote + "CMBO" + chrQuote;
            //Afsender konto
            strBetaling = strBetaling + strComma + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + chrQuote;
            //IBAN benyttes til betalingsformularkode felt, derfor sat til CHECK
            strBetaling = strBetaling + strComma + "CHECK" + chrQuote;
            //Beløb
            strBetaling = strBetaling + strComma + objNode["Belob"].InnerText + chrQuote;
            //Betalingsdato
            strBetaling = strBetaling + strComma + FormatDate(objNode["Betalingsdato"].InnerText) + chrQuote;
            //Valuta
            strBetaling = strBetaling + strComma + chrQuote;
            //businesscode, gammelt felt med udbetalingskode
            strBetaling = strBetaling + strComma + chrQuote;
            //Betalingskanal
            if (objNode["Kanal"].InnerText == "UUA")
            {
                // Check med udbetalingstype (UUA) udbetales vis checken ligesom udenlandsk check
                strBetaling = strBetaling + strComma + "J" + chrQuote;
            }
            else
            {
                // Every Kanal other than UUA, empty included, gets N.
                strBetaling = strBetaling + strComma + "N" + chrQuote;
            }
            //Klarering [Land, kode]
            strBetaling = strBetaling + strComma + chrQuote;
            //minclassification
            strBetaling = strBetaling + strComma + chrQuote;
            //okebv
            strBetaling = strBetaling + strComma + chrQuote;
            //Valør
            strBetaling = strBetaling + strComma + chrQuote;
            //Afsenderadvis
            strBetaling = strBetaling + strComma + objNode["Afsenderadvis"].InnerText + chrQuote;
            //Afsendertekst?
            strBetaling = strBetaling + strComma + chrQuote;
            //Modtagertekst
            strBetaling = strBetaling + strComma + chrQuote;
            //TekstType1
            strBetaling = strBetaling + strComma + objNode["Modtagernavn"].InnerText + chrQuote;
            //TekstType2
            strBetaling = strBetaling + strComma + objNode["Modtageradresse"].InnerText + chrQuote;
            //Feltnr23
            if (objNode["Modtageradresse2"].InnerText == "")
            {
                strBetaling = strBetaling + strComma + TrimPostnrBy(objNode["Modtagerpostnr"].InnerText, objNode["Modtagerby"].InnerText) + chrQuote;
                strBetaling = strBetaling + strComma + chrQuote;
            }
            else
            {
                // Modtageradresse2 must exist as an element even when empty, because it is read
                // before the branch is chosen.
                strBetaling = strBetaling + strComma + objNode["Modtageradresse2"].InnerText + chrQuote;
                strBetaling = strBetaling + strComma + TrimPostnrBy(objNode["Modtagerpostnr"].InnerText, objNode["Modtagerby"].InnerText) + chrQuote;
            }
            //Afsenderreference maam være max 24 char
            strBetaling = strBetaling + strComma + objNode["Afsenderreference"].InnerText + chrQuote;
            //Modtagernavn Max 24 char
            strBetaling = strBetaling + strComma + Left(objNode["Modtagernavn"].InnerText, 24) + chrQuote;
            //Modtagerreference 
            strBetaling = strBetaling + strComma + chrQuote;
            //udbetalingsmetode gammelt felt
            strBetaling = strBetaling + strComma + chrQuote;
            //debitoridentifikation
            strBetaling = strBetaling + strComma + chrQuote;
            //Modtagervej
            strBetaling = strBetaling + strComma + chrQuote;
            //Modtagerpostby
            strBetaling = strBetaling + strComma + chrQuote;
            // As in the giro builder, i carries the number of written texts into the padding
            // check, which fills up to 41.
            int i = 0;
            //Advisering
            if (objNode["Kanal"].InnerText == "UUA")
            {
                XmlNodeList Tekst;
                XmlNode TekstElement;
                Tekst = objNode["Advisering"].SelectNodes("Tekst");
                // Advisering is read only for UUA; other channels never touch it.
                if (Tekst.Count > 0)
                {
                    do
                    {
                        TekstElement = Tekst.Item(i);
                        strBetaling = strBetaling + strComma + TekstElement.InnerText + chrQuote;
                        i = i + 1;
                    } while (i < Tekst.Count);
                }
            }

            // Channels other than UUA reach here with i at 0 and get 41 blank advice fields.
            if (i < 41)
            {
                do
                {
                    strBetaling = strBetaling + strComma + chrQuote;
                    i = i + 1;
                } while (i < 41);
            }

            // Thirteen blanks, as in the giro layout.
            i = 0;
            do
            {
                strBetaling = strBetaling + strComma + chrQuote;
                i = i + 1;
            } while (i < 13);

            //insertdato
            strBetaling = strBetaling + strComma + chrQuote;
            //CPR
            strBetaling = strBetaling + strComma + chrQuote;
            //Unik 
            strBetaling = strBetaling + strComma + objNode["TekniskReference"].InnerText + chrQuote;
            // Status
            strBetaling = strBetaling + strComma + objNode["KvitteringsAnmodning"].InnerText + chrQuote;

        }
        /// <summary>
        /// Writes a foreign account transfer with record type CMUO. The amount sits between two
        /// currency fields whose order depends on Modvaerdivalutakode, and Kanal maps to payout
        /// codes 1 to 5. The receiver, receiver-bank and advice blocks are followed by bank
        /// messages, reporting fields and the receiver bank's SWIFT data.
        /// </summary>
        internal static void CreateForeignAccountTranfer(ref string strBetaling, ref XmlNode objNode)
        {
            string strComma = "," + char.ConvertFromUtf32(34);
            string chrQuote = char.ConvertFromUtf32(34);
            //CMB0 blank record
            strBetaling = chrQuote + "CMUO" + chrQuote;
            //Afsender konto
            strBetaling = strBetaling + strComma + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + chrQuote;
            //Modtagerkonto
            strBetaling = strBetaling + strComma + objNode["Modtagerbankregnr"].InnerText + objNode["Modtagerbankkontonr"].InnerText + chrQuote;
            //Valuta
            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                // Currency pair. With no counter-value currency, the first field holds Valutakode
                // and the second is empty. With one, the first holds Modvaerdivalutakode and the
                // second Valutakode. For example, Valutakode X with Modvaerdivalutakode Y gives Y,
                // amount, X.
                strBetaling = strBetaling + strComma + objNode["Valutakode"].InnerText + chrQuote;
            }
            else
            {
                strBetaling = strBetaling + strComma + objNode["Modvaerdivalutakode"].InnerText + chrQuote;
            }
            //Bel?b
            strBetaling = strBetaling + strComma + objNode["Belob"].InnerText + chrQuote;
            //Modv?rdivalutakode
            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                // This writes the empty Modvaerdivalutakode itself, so the field is blank in the
                // no-counter-value case.
                strBetaling = strBetaling + strComma + objNode["Modvaerdivalutakode"].InnerText + chrQuote;
            }
            else
            {
                strBetaling = strBetaling + strComma + objNode["Valutakode"].InnerText + chrQuote;
            }
            //Betalingsdato
            strBetaling = strBetaling + strComma + FormatDate(objNode["Betalingsdato"].InnerText) + chrQuote;
            //Udbetalingsmetode  
            switch (objNode["Kanal"].InnerText)
            {
                // ALO gives 1, TE 2, EXP 3, EUR 4 and KON 5. Any other Kanal adds no field, so
                // every later field moves one place left.
                case "ALO":
                    strBetaling = strBetaling + strComma + "1" + chrQuote;
                    break;
                case "TE":
                    strBetaling = strBetaling + strComma + "2" + chrQuote;
                    break;
                case "EXP":
                    strBetaling = strBetaling + strComma + "3" + chrQuote;
                    break;
                case "EUR":
                    strBetaling = strBetaling + strComma + "4" + chrQuote;
                    break;
                case "KON":
                    strBetaling = strBetaling + strComma + "5" + chrQuote;
                    break;
            }
            // Receiver block: name, two address lines and joined postcode/town, then the bank's
            // name, address, postcode/town and country, followed by the cost code.
            strBetaling = strBetaling + strComma + objNode["Modtagernavn"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtageradresse"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtageradresse2"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + TrimPostnrBy(objNode["Modtagerpostnr"].InnerText, objNode["Modtagerby"].InnerText) + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerbanknavn"].InnerText + chrQuote;                    
            strBetaling = strBetaling + strComma + objNode["Modtagerbankadresse"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + TrimPostnrBy(objNode["Modtagerbankpostnr"].InnerText, objNode["Modtagerbankby"].InnerText) + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerbankland"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Omkostningskode1"].InnerText + chrQuote;
            //Advisering
            int i = 0;
            XmlNodeList Tekst;
            XmlNode TekstElement;
            // Advisering is required for every payment here.
            Tekst = objNode["Advisering"].SelectNodes("Tekst");
            if (Tekst.Count > 0)
            {
                i = 0;
                do
                {
                    TekstElement = Tekst.Item(i);
                    strBetaling = strBetaling + strComma + TekstElement.InnerText + chrQuote;
                    i = i + 1;
                } while (i < Tekst.Count);
                // The advice block is four fields wide. For example, 1 text gives 3 blanks. More
                // than four texts are all written and widen the record.
                if (Tekst.Count < 4)
                {
                    // mangler blanke
                    i = 0;
                    do
                    {
                        strBetaling = strBetaling + strComma + chrQuote;
                        i = i + 1;
                    } while (i < 4 - Tekst.Count);
                }
            }
            else
            {
                // No texts: four blanks.
                i = 0;
                do
                {
                    strBetaling = strBetaling + strComma + chrQuote;
                    i = i + 1;
                } while (i < 4);
            }
            //Bankmeddelelse
            strBetaling = strBetaling + strComma + objNode["Bankmeddelelse1"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Bankmeddelelse2"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Bankmeddelelse3"].InnerText + chrQuote;
            //Kategorikode
            strBetaling = strBetaling + strComma + objNode["Kategorikode"].InnerText + chrQuote;
            //Indførsel
            strBetaling = strBetaling + strComma + objNode["Indforsel"].InnerText + chrQuote;
            //Kurs
            strBetaling = strBetaling + strComma + objNode["Kursaftalenummer"].InnerText + chrQuote;
            // The exchange agreement number is written into two consecutive fields.
            strBetaling = strBetaling + strComma + objNode["Kursaftalenummer"].InnerText + chrQuote;
            // Sender number, then two blanks before the four Suppanmeldelse fields.
            strBetaling = strBetaling + strComma + objNode["Afsendernummer"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            //Suppanmeldelse
            strBetaling = strBetaling + strComma + objNode["Suppanmeldelse1"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Suppanmeldelse2"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Suppanmeldelse3"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Suppanmeldelse4"].InnerText + chrQuote;
            //Nr
            strBetaling = strBetaling + strComma + chrQuote;
            //SENR
            strBetaling = strBetaling + strComma + chrQuote;
            // Three blanks in all before the sender reference.
            strBetaling = strBetaling + strComma + chrQuote;

            //Reference
            strBetaling = strBetaling + strComma + objNode["Afsenderreference"].InnerText + chrQuote;

            //MODTSENAVN
            strBetaling = strBetaling + strComma + chrQuote;
            //MODTADR1
            strBetaling = strBetaling + strComma + chrQuote;
            //MODTPBBY
            strBetaling = strBetaling + strComma + chrQuote;
            //INFOTEKST
            strBetaling = strBetaling + strComma + chrQuote;
            //SWIFT
            strBetaling = strBetaling + strComma + chrQuote;
            //INDF?RSEL
            strBetaling = strBetaling + strComma + chrQuote;
            //STATISTIK
            strBetaling = strBetaling + strComma + objNode["Kurstype"].InnerText  + chrQuote;
            //LOKALNR
            strBetaling = strBetaling + strComma + chrQuote;
            //KANTTROD
            strBetaling = strBetaling + strComma + chrQuote;
            //Internationalt tjek
            strBetaling = strBetaling + strComma + chrQuote;
            //Fornyelsesdage
            strBetaling = strBetaling + strComma + chrQuote;

            // Receiver bank identification in this order: SWIFT, bank code, national bank number
            // and bank country code.
            strBetaling = strBetaling + strComma + objNode["Modtagerbankswift"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerbankkode"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerbanknummer"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerbanklandekode"].InnerText + chrQuote;
            //KATEGORIKODE
            strBetaling = strBetaling + strComma + chrQuote;
            //MODTAGERHJLANDSKODE
            strBetaling = strBetaling + strComma + objNode["Modtagerhjemlandskode"].InnerText + chrQuote;
            //TEKNISKREFERENCE
            strBetaling = strBetaling + strComma + objNode["TekniskReference"].InnerText + chrQuote;
            //KVITTERINGSANMODNING
            strBetaling = strBetaling + strComma + objNode["KvitteringsAnmodning"].InnerText + chrQuote;
        }

        /// <summary>
        /// Writes a foreign check with record type CMUO and CHECK in the receiver-account field.
        /// Kanal picks among DFA, DFF and DFM: DFM adds receiver postcode/town, country and advice
        /// texts, DFF adds the sender registration number, and each of the three sets a numeric
        /// code. Betalingsmetode MTC sets an X flag.
        /// </summary>
        internal static void CreateForeignCheckTranfer(ref string strBetaling, ref XmlNode objNode)
        {
            String strComma = "," + char.ConvertFromUtf32(34);
            String chrQuote = char.ConvertFromUtf32(34);
            // CMB0 blank record
            strBetaling = chrQuote + "CMUO" + chrQuote;
            // Afsender konto
            strBetaling = strBetaling + strComma + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + chrQuote;
            // pladsholder for check
            strBetaling = strBetaling + strComma + "CHECK" + chrQuote;
            // Valuta, hvis modtager og afsender valuta er forskellig
            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                // Same currency order as the account builder: the counter-value currency comes
                // first when present, otherwise Valutakode first and a blank second field.
                strBetaling = strBetaling + strComma + objNode["Valutakode"].InnerText + chrQuote;
            }
            else
            {
                strBetaling = strBetaling + strComma + objNode["Modvaerdivalutakode"].InnerText + chrQuote;
            }
            // Beløb
            strBetaling = strBetaling + strComma + objNode["Belob"].InnerText + chrQuote;
            // Modværdivalutakode
            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                strBetaling = strBetaling + strComma + objNode["Modvaerdivalutakode"].InnerText + chrQuote;
            }
            else
            {
                strBetaling = strBetaling + strComma + objNode["Valutakode"].InnerText + chrQuote;
            }
            // Betalingsdato
            strBetaling = strBetaling + strComma + FormatDate(objNode["Betalingsdato"].InnerText) + chrQuote;
            // Udbetalingsmetode (null gyldig i dette tilfælde)
            strBetaling = strBetaling + strComma + chrQuote;
            // Udstedt til (navn)
            strBetaling = strBetaling + strComma + objNode["Modtagernavn"].InnerText + chrQuote;
            // Udstedt til (adresse)
            strBetaling = strBetaling + strComma + objNode["Modtageradresse"].InnerText + chrQuote;
            // Udbetalingskanal=Check i Danmark 
            if (objNode["Kanal"].InnerText == "DFM")
            {
                // Udstedt til (postnr + bynavn)
                strBetaling = strBetaling + strComma + TrimPostnrBy(objNode["Modtagerpostnr"].InnerText, objNode["Modtagerby"].InnerText) + chrQuote;
                // Udstedt til kontoland hvis Check i Danmark
                strBetaling = strBetaling + strComma + objNode["Modtagerland"].InnerText + chrQuote;
            }
            else
            {
                // Checks other than DFM leave postcode/town and country blank; two fields are
                // written either way.
                strBetaling = strBetaling + strComma + chrQuote;
                strBetaling = strBetaling + strComma + chrQuote;
            }

            // Five fixed blanks before the advice area.
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;

            // Adviseringstekst til Check i DK
            if (objNode["Kanal"].InnerText == "DFM")
            {
                // Advice texts are read only for DFM; other channels never touch Advisering.
                XmlNodeList Tekst;
                XmlNode TekstElement;
                Tekst = objNode["Advisering"].SelectNodes("Tekst");
                if (Tekst.Count > 0)
                {
                    int i = 0;
                    do
                    {
                        TekstElement = Tekst.Item(i);
                        strBetaling = strBetaling + strComma + TekstElement.InnerText + chrQuote;
                        i = i + 1;
                    } while (i < Tekst.Count);

                    // Pads to four advice fields. For example, 4 texts add none and 2 texts add 2
                    // blanks.
                    if (Tekst.Count < 4)
                    {
                        // mangler blanke
                        i = 0;
                        do
                        {
                            strBetaling = strBetaling + strComma + chrQuote;
                            i = i + 1;
                        } while (i < 4 - Tekst.Count);
                    }
                }
                else
                {
                    int i = 0;
                    do
                    {
                        strBetaling = strBetaling + strComma + chrQuote;
                        i = i + 1;
                    } while (i < 4);
                }
            }
            else
            {
                // Channels other than DFM: four blank advice fields.
                int i = 0;
                do
                {
                    strBetaling = strBetaling + strComma + chrQuote;
                    i = i + 1;
                } while (i < 4);
            }

            // Three blanks before Kategorikode.
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            // Kategorikode
            strBetaling = strBetaling + strComma + objNode["Kategorikode"].InnerText + chrQuote;
            // Indførsel
            strBetaling = strBetaling + strComma + objNode["Indforsel"].InnerText + chrQuote;
            // Kurs
            strBetaling = strBetaling + strComma + objNode["Kursaftalenummer"].InnerText + chrQuote;
            // Kurs
            strBetaling = strBetaling + strComma + objNode["Kursaftalenummer"].InnerText + chrQuote;
            // Afsendernummer
            strBetaling = strBetaling + strComma + objNode["Afsendernummer"].InnerText + chrQuote;
            // Modtagerlandekode
            strBetaling = strBetaling + strComma + objNode["Modtagerlandekode"].InnerText + chrQuote;
            // A blank, then the four Suppanmeldelse fields.
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Suppanmeldelse1"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Suppanmeldelse2"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Suppanmeldelse3"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Suppanmeldelse4"].InnerText + chrQuote;
            // Nr
            strBetaling = strBetaling + strComma + chrQuote;
            // SENR
            strBetaling = strBetaling + strComma + chrQuote;
            // Three blanks in all before the sender reference.
            strBetaling = strBetaling + strComma + chrQuote;
            // Reference
            strBetaling = strBetaling + strComma + objNode["Afsenderreference"].InnerText + chrQuote;

            // INFOTEKST
            strBetaling = strBetaling + strComma + chrQuote;
            // SWIFT
            strBetaling = strBetaling + strComma + chrQuote;

            // Always one field: X for MTC, blank for any other Betalingsmetode.
            switch (objNode["Betalingsmetode"].InnerText)
            {
                case "MTC":
                    strBetaling = strBetaling + strComma + "X" + chrQuote;
                    break;
                default:
                    strBetaling = strBetaling + strComma + chrQuote;
                    break;
            }

            // DFA gives 1, DFF 2 and DFM 3. Any other Kanal adds no field here.
            switch (objNode["Kanal"].InnerText)
            {
                case "DFA":
                    strBetaling = strBetaling + strComma + "1" + chrQuote;
                    break;
                case "DFF":
                    strBetaling = strBetaling + strComma + "2" + chrQuote;
                    break;
                case "DFM":
                    strBetaling = strBetaling + strComma + "3" + chrQuote;
                    break;
            }

            // Lokalnr
            strBetaling = strBetaling + strComma + chrQuote;
            // Kanttrod
            strBetaling = strBetaling + strComma + chrQuote;
            // Statistikkode
            strBetaling = strBetaling + strComma + objNode["Kurstype"].InnerText + chrQuote;

            // Only DFF carries the sender registration number here; the others get a blank.
            if (objNode["Kanal"].InnerText == "DFF")
            {
                strBetaling = strBetaling + strComma + objNode["Afsenderbankregnr"].InnerText + chrQuote;
            }
            else
            {
                strBetaling = strBetaling + strComma + chrQuote;
            }
            // Modtagerbankkode
            strBetaling = strBetaling + strComma + chrQuote;
            // Sender texts 1 and 2 follow the blank bank-code field.
            strBetaling = strBetaling + strComma + objNode["Afsendertekst1"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Afsendertekst2"].InnerText + chrQuote;

            // Five blanks before the receiver home-country code.
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            // Modtagerhjemlandskode
            strBetaling = strBetaling + strComma + objNode["Modtagerhjemlandskode"].InnerText + chrQuote;
            // Teknisk reference
            strBetaling = strBetaling + strComma + objNode["TekniskReference"].InnerText + chrQuote;
            // Kvitteringsanmodning
            strBetaling = strBetaling + strComma + objNode["KvitteringsAnmodning"].InnerText + chrQuote;
        }

        /// <summary>
        /// Writes a Norwegian local transfer with record type CMNI. Betalingsmetode NLK means
        /// payment to an account: the receiver account is filled and the method is F. Anything else
        /// leaves the account blank and writes K. Kanal maps to U, M or R. Here the receiver
        /// postcode and town are separate fields rather than one joined field, and the advice area
        /// is twelve fields wide.
        /// </summary>
        internal static void CreateNoLocalForeignTranfer(ref string strBetaling, ref XmlNode objNode)
        {
            String strComma = "," + char.ConvertFromUtf32(34);
            String chrQuote = char.ConvertFromUtf32(34);
            // CMNI record maa kun bruges til NO
            strBetaling = chrQuote + "CMNI" + chrQuote;
            // Afsender konto
            strBetaling = strBetaling + strComma +
                          objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + chrQuote;

            // Only NLK fills the receiver account. Every other method writes one blank field, so
            // this position always exists.
            switch (objNode["Betalingsmetode"].InnerText)
            {
                case "NLK":
                    // Modtager til konto
                    strBetaling = strBetaling + strComma + objNode["Modtagerbankregnr"].InnerText + objNode["Modtagerbankkontonr"].InnerText + chrQuote;
                    break;
                default:
                    // Ved check spaces
                    strBetaling = strBetaling + strComma + chrQuote;
                    break;
            }
            // Bel?b
            strBetaling = strBetaling + strComma + objNode["Belob"].InnerText + chrQuote;
            // Betalingsdato
            strBetaling = strBetaling + strComma + FormatDate(objNode["Betalingsdato"].InnerText) + chrQuote;
            // Valuta
            strBetaling = strBetaling + strComma + objNode["Valutakode"].InnerText + chrQuote;
            // F for NLK, K for every other method, empty included.
            switch (objNode["Betalingsmetode"].InnerText)
            {
                case "NLK":
                    strBetaling = strBetaling + strComma + "F" + chrQuote;
                    break;
                default:
                    strBetaling = strBetaling + strComma + "K" + chrQuote;
                    break;
            }

            // NKU and NUU both give U, NKM gives M and NKR gives R. Any Kanal not listed adds no
            // field.
            switch (objNode["Kanal"].InnerText)
            {
                case "NKU":
                    strBetaling = strBetaling + strComma + "U" + chrQuote;
                    break;
                case "NKM":
                    strBetaling = strBetaling + strComma + "M" + chrQuote;
                    break;
                case "NKR":
                    strBetaling = strBetaling + strComma + "R" + chrQuote;
                    break;
                case "NUU":
                    strBetaling = strBetaling + strComma + "U" + chrQuote;
                    break;
            }

            // UDST Landekode
            strBetaling = strBetaling + strComma + chrQuote;
            // Beløb Moms
            strBetaling = strBetaling + strComma + chrQuote;
            // Rentedato
            strBetaling = strBetaling + strComma + chrQuote;
            // Dag til betaling
            strBetaling = strBetaling + strComma + chrQuote;
            // Afsenderadvis
            strBetaling = strBetaling + strComma + objNode["Afsenderadvis"].InnerText + chrQuote;
            // Feri-ID TekstType1
            strBetaling = strBetaling + strComma + objNode["Afsendertekst1"].InnerText + chrQuote;
            // Personal-ID TekstType2
            strBetaling = strBetaling + strComma + objNode["Afsendertekst2"].InnerText + chrQuote;
            // Modtagernavn
            strBetaling = strBetaling + strComma + objNode["Modtagernavn"].InnerText + chrQuote;
            // Modtagevej
            strBetaling = strBetaling + strComma + objNode["Modtageradresse"].InnerText + chrQuote;
            // Modtagerpostnr
            strBetaling = strBetaling + strComma + objNode["Modtagerpostnr"].InnerText + chrQuote;
            // Modtagerby
            strBetaling = strBetaling + strComma + objNode["Modtagerby"].InnerText + chrQuote;
            // Reference
            strBetaling = strBetaling + strComma + objNode["Afsenderreference"].InnerText + chrQuote;
            // Betalingsreference
            strBetaling = strBetaling + strComma + Left(objNode["Modtagernavn"].InnerText, 24) + chrQuote;
            // Modtagerreference follows the receiver name cut to 24 characters.
            strBetaling = strBetaling + strComma + objNode["Modtagerreference"].InnerText + chrQuote;
            // E?dle-ID
            strBetaling = strBetaling + strComma + chrQuote;
            // Debitoridentifikation
            strBetaling = strBetaling + strComma + objNode["Debitoridentifikation"].InnerText + chrQuote;
            // Dokumentdato
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            // Advisering
            XmlNodeList Tekst;
            XmlNode TekstElement;
            int i;
            // Advisering is required; its Tekst children are copied one per field.
            Tekst = objNode["Advisering"].SelectNodes("Tekst");
            if (Tekst.Count > 0)
            {
                i = 0;
                do
                {
                    TekstElement = Tekst.Item(i);
                    strBetaling = strBetaling + strComma + TekstElement.InnerText + chrQuote;
                    i = i + 1;
                } while (i < Tekst.Count);

                // Twelve advice fields. For example, 5 texts are followed by 7 blanks, and more
                // than twelve texts widen the record.
                if (Tekst.Count < 12)
                {
                    // mangler blanke
                    i = 0;
                    do
                    {
                        strBetaling = strBetaling + strComma + chrQuote;
                        i = i + 1;
                    } while (i < 12 - Tekst.Count);
                }
            }
            else
            {
                // No texts: twelve blanks.
                i = 0;
                do
                {
                    strBetaling = strBetaling + strComma + chrQuote;
                    i = i + 1;
                } while (i < 12);
            }
            // Statistikkode
            strBetaling = strBetaling + strComma + objNode["Kategorikode"].InnerText + chrQuote;
            // Modtagerlandekode
            strBetaling = strBetaling + strComma + objNode["Modtagerlandekode"].InnerText + chrQuote;
            // Telefonkunderef
            strBetaling = strBetaling + strComma + objNode["Suppanmeldelse1"].InnerText + chrQuote;
            // Telefonkundenavn
            strBetaling = strBetaling + strComma + objNode["Suppanmeldelse2"].InnerText + chrQuote;
            // Kreditornr
            strBetaling = strBetaling + strComma + objNode["Modtagernummer"].InnerText + chrQuote;
            // Debitornr
            strBetaling = strBetaling + strComma + objNode["Afsendernummer"].InnerText + chrQuote;
            // i runs from 0 to 28 inclusive, so 29 blank fields come before the technical
            // reference.
            for (i = 0; i <= 28; i++)
            {
                strBetaling = strBetaling + strComma + chrQuote;
            }
            // Teknisk reference
            strBetaling = strBetaling + strComma + objNode["TekniskReference"].InnerText + chrQuote;
            // Kvitteringsanmodning
            strBetaling = strBetaling + strComma + objNode["KvitteringsAnmodning"].InnerText + chrQuote;
        }
        /// <summary>
        /// Writes a Norwegian foreign account transfer with record type CMUONO. The layout
        /// resembles CreateForeignAccountTranfer, but the receiver block carries the receiver
        /// country instead of a second address line and the date is reordered inline. The tail
        /// holds its own run of blank, reference and SWIFT fields.
        /// </summary>
        internal static void CreateNoForeignAccountTranfer(ref string strBetaling, ref XmlNode objNode)
        {
            String strComma = "," + char.ConvertFromUtf32(34);
            String chrQuote = char.ConvertFromUtf32(34);

            // CMB0 blank record
            strBetaling = chrQuote + "CMUONO" + chrQuote;
            // Afsender konto
            strBetaling = strBetaling + strComma + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + chrQuote;
            // Modtagerkonto
            strBetaling = strBetaling +
                          strComma +
                          objNode["Modtagerbankregnr"].InnerText + objNode["Modtagerbankkontonr"].InnerText + chrQuote;
            // Valuta
            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                // Counter-value currency first when given; otherwise Valutakode first and the
                // second currency field blank.
                strBetaling = strBetaling + strComma + objNode["Valutakode"].InnerText + chrQuote;
            }
            else
            {
                strBetaling = strBetaling + strComma + objNode["Modvaerdivalutakode"].InnerText + chrQuote;
            }
            // Beløb
            strBetaling = strBetaling + strComma + objNode["Belob"].InnerText + chrQuote;
            // Valuta
            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                strBetaling = strBetaling + strComma + objNode["Modvaerdivalutakode"].InnerText + chrQuote;
            }
            else
            {
                strBetaling = strBetaling + strComma + objNode["Valutakode"].InnerText + chrQuote;
            }
            // Betalingsdato
            strBetaling = strBetaling +
                          strComma +
                          objNode["Betalingsdato"].InnerText.Substring(6, 2) +
                          objNode["Betalingsdato"].InnerText.Substring(4, 2) +
                          objNode["Betalingsdato"].InnerText.Substring(0, 4) + chrQuote;

            // The inline Substring calls just above do the same as FormatDate, turning yyyyMMdd
            // into ddMMyyyy, and need at least eight characters. The Kanal codes 1 to 5 match the
            // foreign account builder, and other values add no field.
            switch (objNode["Kanal"].InnerText)
            {
                case "ALO":
                    // Almindelig
                    strBetaling = strBetaling + strComma + "1" + chrQuote;
                    break;
                case "TE":
                    // Telex
                    strBetaling = strBetaling + strComma + "2" + chrQuote;
                    break;
                case "EXP":
                    // Expres
                    strBetaling = strBetaling + strComma + "3" + chrQuote;
                    break;
                case "EUR":
                    // Eurexpres
                    strBetaling = strBetaling + strComma + "4" + chrQuote;
                    break;
                case "KON":
                    // Check konto i Norge
                    strBetaling = strBetaling + strComma + "5" + chrQuote;
                    break;
            }

            // Receiver block: name, address, postcode/town and country, then the bank's name,
            // address, postcode/town and country, and the cost code.
            strBetaling = strBetaling + strComma + objNode["Modtagernavn"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtageradresse"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + TrimPostnrBy(objNode["Modtagerpostnr"].InnerText, objNode["Modtagerby"].InnerText) + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerland"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerbanknavn"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerbankadresse"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + TrimPostnrBy(objNode["Modtagerbankpostnr"].InnerText, objNode["Modtagerbankby"].InnerText) + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerbankland"].InnerText  + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Omkostningskode1"].InnerText + chrQuote;
            //Advisering

            XmlNodeList Tekst;
            XmlNode TekstElement;
            int i = 0;
            Tekst = objNode["Advisering"].SelectNodes("Tekst");
            if (Tekst.Count > 0)
            {
                i = 0;
                do
                {
                    TekstElement = Tekst.Item(i);
                    strBetaling = strBetaling + strComma + TekstElement.InnerText + chrQuote;
                    i = i + 1;
                } while (i < Tekst.Count);
                // Four advice fields; any shortfall becomes blanks.
                if (Tekst.Count < 4)
                {
                    // mangler blanke
                    i = 0;
                    do
                    {
                        strBetaling = strBetaling + strComma + chrQuote;
                        i = i + 1;
                    } while (i < 4 - Tekst.Count);
                }
            }
            else
            {
                // No texts: four blanks.
                i = 0;
                do
                {
                    strBetaling = strBetaling + strComma + chrQuote;
                    i = i + 1;
                } while (i < 4);
            }
            //Bankmeddelelse
            strBetaling = strBetaling + strComma + objNode["Bankmeddelelse1"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Bankmeddelelse2"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Bankmeddelelse3"].InnerText + chrQuote;
            
            //Kurs
            strBetaling = strBetaling + strComma + chrQuote;
            // Two blanks, then the exchange agreement number twice.
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Kursaftalenummer"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Kursaftalenummer"].InnerText + chrQuote;
            //Afsendernr
            strBetaling = strBetaling + strComma + objNode["Afsendernummer"].InnerText + chrQuote;
            //Valutakode2
            strBetaling = strBetaling + strComma + chrQuote;
            //Last-nr
            strBetaling = strBetaling + strComma + chrQuote;
            //Suppanmeldelse
            strBetaling = strBetaling + strComma + objNode["Suppanmeldelse1"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Suppanmeldelse2"].InnerText + chrQuote;
            // Five blanks after the two Suppanmeldelse fields.
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            //Reference
            strBetaling = strBetaling + strComma + objNode["Afsenderreference"].InnerText + chrQuote;

            //MODTSENAVN
            strBetaling = strBetaling + strComma + Left(objNode["Modtagernavn"].InnerText, 24) + chrQuote;
            //MODTADR1
            strBetaling = strBetaling + strComma + chrQuote;
            //MODTPBBY
            strBetaling = strBetaling + strComma + chrQuote;
            //INFOTEKST
            strBetaling = strBetaling + strComma + chrQuote;
            //SWIFT
            strBetaling = strBetaling + strComma + chrQuote;
            //INDF?RSEL
            strBetaling = strBetaling + strComma + chrQuote;
            //STATISTIK
            strBetaling = strBetaling + strComma + objNode["Kurstype"].InnerText + chrQuote;
            //LOKALNR
            strBetaling = strBetaling + strComma + chrQuote;
            //KANTTROD
            strBetaling = strBetaling + strComma + chrQuote;
            //Kategorikode
            strBetaling = strBetaling + strComma + chrQuote;
            //Fornyelsesdage
            strBetaling = strBetaling + strComma + chrQuote;

            // The receiver bank's SWIFT, bank code, bank number and bank country code.
            strBetaling = strBetaling + strComma + objNode["Modtagerbankswift"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerbankkode"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerbanknummer"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerbanklandekode"].InnerText + chrQuote;
            //Kategorikode
            strBetaling = strBetaling + strComma + objNode["Kategorikode"].InnerText + chrQuote;
            //Landekode
            strBetaling = strBetaling + strComma + objNode["Modtagerhjemlandskode"].InnerText + chrQuote;
            //TEKNISKREFERENCE
            strBetaling = strBetaling + strComma + objNode["TekniskReference"].InnerText + chrQuote;
            //Kvitteringsanmodning
            strBetaling = strBetaling + strComma + objNode["KvitteringsAnmodning"].InnerText + chrQuote;
        }
        /// <summary>
        /// Writes a Norwegian foreign check with record type CMUONO and CHECK in the receiver
        /// field. Betalingsmetode NTC sets an X flag. Kanal DFA writes 1 and every other value
        /// writes 3, so both flag positions are always present. The receiver name cut to 24
        /// characters goes into the info-text position.
        /// </summary>
        internal static void CreateNoForeignCheckTranfer(ref string strBetaling, ref XmlNode objNode)
        {
            String strComma = "," + char.ConvertFromUtf32(34);
            String chrQuote = char.ConvertFromUtf32(34);

            // CMB0 blank record
            strBetaling = chrQuote + "CMUONO" + chrQuote;
            // Afsender konto
            strBetaling = strBetaling + strComma + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + chrQuote;
            // pladsholder for check
            strBetaling = strBetaling + strComma + "CHECK" + chrQuote;
            // Valuta, hvis modtager og afsender valuta er forskellig
            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                // Counter-value currency first when present, as in the other foreign builders.
                strBetaling = strBetaling + strComma + objNode["Valutakode"].InnerText + chrQuote;
            }
            else
            {
                strBetaling = strBetaling + strComma + objNode["Modvaerdivalutakode"].InnerText + chrQuote;
            }
            // Beløb
            strBetaling = strBetaling + strComma + objNode["Belob"].InnerText + chrQuote;
            // Modværdivalutakode
            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                strBetaling = strBetaling + strComma + objNode["Modvaerdivalutakode"].InnerText + chrQuote;
            }
            else
            {
                strBetaling = strBetaling + strComma + objNode["Valutakode"].InnerText + chrQuote;
            }
            // Betalingsdato
            strBetaling = strBetaling + strComma + FormatDate(objNode["Betalingsdato"].InnerText) + chrQuote;

            // Udbetalingsmetode (null gyldig i dette tilfælde)
            strBetaling = strBetaling + strComma + chrQuote;
            // Udstedt til (navn)
            strBetaling = strBetaling + strComma + objNode["Modtagernavn"].InnerText + chrQuote;
            // Udstedt til (adresse)
            strBetaling = strBetaling + strComma + objNode["Modtageradresse"].InnerText + chrQuote;
            // Udstedt til (postnr + bynavn)
            strBetaling = strBetaling + strComma + TrimPostnrBy(objNode["Modtagerpostnr"].InnerText, objNode["Modtagerby"].InnerText) + chrQuote;
            // Udstedt til kontoland
            strBetaling = strBetaling + strComma + objNode["Modtagerland"].InnerText + chrQuote;
            // Kanttr?d
            strBetaling = strBetaling + strComma + chrQuote;
            // Klarering
            strBetaling = strBetaling + strComma + chrQuote;
            // Statistik
            strBetaling = strBetaling + strComma + chrQuote;
            // Ordre
            strBetaling = strBetaling + strComma + chrQuote;
            // Ordredato
            strBetaling = strBetaling + strComma + chrQuote;

            // Adviseringstekst (skal medsendes så tomme adviseringslinjer fyldes med blanke tegn)
            XmlNodeList Tekst;
            XmlNode TekstElement;
            // Advice is always read here and padded to four fields.
            int i = 0;
            Tekst = objNode["Advisering"].SelectNodes("Tekst");
            if (Tekst.Count > 0)
            {
                i = 0;
                do
                {
                    TekstElement = Tekst.Item(i);
                    strBetaling = strBetaling + strComma + TekstElement.InnerText + chrQuote;
                    i = i + 1;
                } while (i < Tekst.Count);
                // For example, 1 text is followed by 3 blanks.
                if (Tekst.Count < 4)
                {
                    // fyld blanke
                    i = 0;
                    do
                    {
                        strBetaling = strBetaling + strComma + chrQuote;
                        i = i + 1;
                    } while (i < 4 - Tekst.Count);
                }
            }
            else
            {
                i = 0;
                do
                {
                    strBetaling = strBetaling + strComma + chrQuote;
                    i = i + 1;
                } while (i < 4);
            }
            //Bankmeddelelse
            strBetaling = strBetaling + strComma + objNode["Bankmeddelelse1"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Bankmeddelelse2"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Bankmeddelelse3"].InnerText + chrQuote;
            //Kategorikode
            strBetaling = strBetaling + strComma + chrQuote;
            //Indf?rsel
            strBetaling = strBetaling + strComma + chrQuote;
            //Kurs
            strBetaling = strBetaling + strComma + objNode["Kursaftalenummer"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Kursaftalenummer"].InnerText + chrQuote;

            //Afsendernr
            strBetaling = strBetaling + strComma + objNode["Afsendernummer"].InnerText + chrQuote;
            //Modtagerlandekode
            strBetaling = strBetaling + strComma + objNode["Modtagerlandekode"].InnerText + chrQuote;

            // A blank, the two Suppanmeldelse fields, then five blanks.
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Suppanmeldelse1"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Suppanmeldelse2"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            //Reference
            strBetaling = strBetaling + strComma + objNode["Afsenderreference"].InnerText + chrQuote;

            //INFOTEKST
            strBetaling = strBetaling + strComma + Left(objNode["Modtagernavn"].InnerText,24) + chrQuote;
            //SWIFT
            strBetaling = strBetaling + strComma + chrQuote;

            // NTC gives X and any other value a blank, so this is always one field.
            switch (objNode["Betalingsmetode"].InnerText)
            {
                case "NTC":
                    strBetaling = strBetaling + strComma + "X" + chrQuote;
                    break;
                default:
                    strBetaling = strBetaling + strComma + chrQuote;
                    break;
            }
            // DFA gives 1; every other Kanal, empty included, gives 3.
            switch (objNode["Kanal"].InnerText)
            {
                case "DFA":
                    strBetaling = strBetaling + strComma + "1" + chrQuote;
                    break;
                default:
                    strBetaling = strBetaling + strComma + "3" + chrQuote;
                    break;
            }
            //Lokalnummer
            strBetaling = strBetaling + strComma + chrQuote;
            //Valutakode1
            strBetaling = strBetaling + strComma + chrQuote;
            //Statistikkode
            strBetaling = strBetaling + strComma + objNode["Kurstype"].InnerText + chrQuote;
            //Kode til landekort
            strBetaling = strBetaling + strComma + chrQuote;
            //Bel?b til ?vrig sum
            strBetaling = strBetaling + strComma + objNode["Omkostningskode1"].InnerText + chrQuote;
            //Diverse
            strBetaling = strBetaling + strComma + chrQuote;
            //Enhed alfa
            strBetaling = strBetaling + strComma + chrQuote;
            //Antal
            strBetaling = strBetaling + strComma + chrQuote;
            //Pris
            strBetaling = strBetaling + strComma + chrQuote;
            //Rentedatao
            strBetaling = strBetaling + strComma + chrQuote;
            //?rsager
            strBetaling = strBetaling + strComma + chrQuote;
            //Kategorikodeo
            strBetaling = strBetaling + strComma + objNode["Kategorikode"].InnerText + chrQuote;
            //Modtagertjek
            strBetaling = strBetaling + strComma + objNode["Modtagerhjemlandskode"].InnerText + chrQuote;
            //TekniskReference
            strBetaling = strBetaling + strComma + objNode["TekniskReference"].InnerText + chrQuote;
            //Kvitteringsanmodning
            strBetaling = strBetaling + strComma + objNode["KvitteringsAnmodning"].InnerText + chrQuote;
        }
        /// <summary>
        /// Writes a Swedish local transfer with record type CMSI. Betalingsmetode picks the
        /// receiver field (account for SLK, blank for SLU, Kreditornummer for SLG and SLP) and a
        /// method letter K, U, G or P. Kanal maps to a blank or to a U, M or R letter. The advice
        /// area is 30 fields wide.
        /// </summary>
        internal static void CreateSeLocalForeignTranfer(ref string strBetaling, ref XmlNode objNode)
        {
            String strComma = "," + char.ConvertFromUtf32(34);
            String chrQuote = char.ConvertFromUtf32(34);

            // CMSI record maa kun bruges til SE
            strBetaling = chrQuote + "CMSI" + chrQuote;
            // Afsender konto
            strBetaling = strBetaling + strComma + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + chrQuote;
            // A Betalingsmetode outside these four adds no receiver field.
            switch (objNode["Betalingsmetode"].InnerText)
            {
                // SLK Til bankkonto Modtagerbankkonto
                case "SLK":
                    strBetaling = strBetaling + strComma + objNode["Modtagerbankregnr"].InnerText + objNode["Modtagerbankkontonr"].InnerText + chrQuote;
                    break;
                // SLU Check
                case "SLU":
                    strBetaling = strBetaling + strComma + chrQuote;
                    break;
                // SLG Girokonto Kreditornummer på Girokonto (7 numre Bankgiro 9 numre plusgiro)
                case "SLG":
                    // SLG and SLP both write Kreditornummer; only the method letter below tells
                    // them apart.
                    strBetaling = strBetaling + strComma + objNode["Kreditornummer"].InnerText + chrQuote;
                    break;
                // SLP Postgiro Kreditornummer på Postgiro (9 numre)
                case "SLP":
                    strBetaling = strBetaling + strComma + objNode["Kreditornummer"].InnerText + chrQuote;
                    break;
            }
            // Beløb
            strBetaling = strBetaling + strComma + objNode["Belob"].InnerText + chrQuote;
            // Betalingsdato
            strBetaling = strBetaling + strComma + FormatDate(objNode["Betalingsdato"].InnerText) + chrQuote;
            // Currency field directly after the date.
            strBetaling = strBetaling + strComma + objNode["Valutakode"].InnerText + chrQuote;
            // K, U, G or P by method. An unknown method adds no field.
            switch (objNode["Betalingsmetode"].InnerText)
            {
                case "SLK":
                    // Udbetalingsmetode
                    strBetaling = strBetaling + strComma + "K" + chrQuote;
                    break;
                case "SLU":
                    // Udbetalingsmetode
                    strBetaling = strBetaling + strComma + "U" + chrQuote;
                    break;
                case "SLG":
                    // Udbetalingsmetode
                    strBetaling = strBetaling + strComma + "G" + chrQuote;
                    break;
                case "SLP":
                    // Udbetalingsmetode
                    strBetaling = strBetaling + strComma + "P" + chrQuote;
                    break;
            }
            // Kanal
            switch (objNode["Kanal"].InnerText)
            {
                // SKM writes a blank field. An unlisted Kanal is different: it adds no field at
                // all.
                case "SKM":
                    strBetaling = strBetaling + strComma + chrQuote;
                    break;
                case "SKU":
                    strBetaling = strBetaling + strComma + "U" + chrQuote;
                    break;
                case "SUU":
                    strBetaling = strBetaling + strComma + "U" + chrQuote;
                    break;
                case "SGM":
                    strBetaling = strBetaling + strComma + "M" + chrQuote;
                    break;
                case "SGU":
                    strBetaling = strBetaling + strComma + "U" + chrQuote;
                    break;
                case "SGR":
                    strBetaling = strBetaling + strComma + "R" + chrQuote;
                    break;
            }

            // Klarering
            strBetaling = strBetaling + strComma + chrQuote;
            // Statistikkode
            strBetaling = strBetaling + strComma + chrQuote;
            // Valørdato
            strBetaling = strBetaling + strComma + chrQuote;
            // Omkostningskode
            strBetaling = strBetaling + strComma + chrQuote;
            // Afsenderadvis
            strBetaling = strBetaling + strComma + objNode["Afsenderadvis"].InnerText + chrQuote;
            // Feri-ID TekstType1
            strBetaling = strBetaling + strComma + objNode["Afsendertekst1"].InnerText + chrQuote;
            // Personal-ID TekstType2
            strBetaling = strBetaling + strComma + objNode["Afsendertekst2"].InnerText + chrQuote;
            // Modtagernavn
            strBetaling = strBetaling + strComma + objNode["Modtagernavn"].InnerText + chrQuote;
            // Modtagevej
            strBetaling = strBetaling + strComma + objNode["Modtageradresse"].InnerText + chrQuote;
            // Modtagerpostnr
            strBetaling = strBetaling + strComma + objNode["Modtagerpostnr"].InnerText + chrQuote;
            // Modtagerby
            strBetaling = strBetaling + strComma + objNode["Modtagerby"].InnerText + chrQuote;
            // Reference
            strBetaling = strBetaling + strComma + objNode["Afsenderreference"].InnerText + chrQuote;
            // Debitorreference
            strBetaling = strBetaling + strComma + chrQuote;
            // Medddelse til modtager
            strBetaling = strBetaling + strComma + objNode["Modtagerreference"].InnerText + chrQuote;
            // Last nr
            strBetaling = strBetaling + strComma + chrQuote;
            // E?dle-ID
            strBetaling = strBetaling + strComma + objNode["Debitoridentifikation"].InnerText + chrQuote;
            // Dokumentdato
            strBetaling = strBetaling + strComma + chrQuote;
            // Two blanks close the document-date area before the advice texts.
            strBetaling = strBetaling + strComma + chrQuote;
            // Advisering
            XmlNodeList Tekst;
            XmlNode TekstElement;
            int i = 0;
            Tekst = objNode["Advisering"].SelectNodes("Tekst");
            // i counts the written texts and is then reused as the start of the padding.
            i = 0;
            if (Tekst.Count > 0)
            {
                do
                {
                    TekstElement = Tekst.Item(i);
                    strBetaling = strBetaling + strComma + TekstElement.InnerText + chrQuote;
                    i = i + 1;
                } while (i < Tekst.Count);
            }
            // Pads to 30. For example, 12 texts leave 18 blanks. With 30 or more texts nothing is
            // added.
            if (i < 30)
            {
                do
                {
                    strBetaling = strBetaling + strComma + chrQuote;
                    i = i + 1;
                } while (i < 30);
            }
            // Teknisk reference
            strBetaling = strBetaling + strComma + objNode["TekniskReference"].InnerText + chrQuote;
            // Kvitteringsanmodning
            strBetaling = strBetaling + strComma + objNode["KvitteringsAnmodning"].InnerText + chrQuote;
        }

        /// <summary>
        /// Writes a Swedish foreign account transfer with record type CMUOSE. The field order
        /// follows CreateNoForeignAccountTranfer closely: after Afsendernummer come nine blanks
        /// where the Norwegian record has its two Suppanmeldelse fields among blanks. The receiver
        /// name, cut to 24 characters, goes under MODTSENAVN, and Kategorikode and the home-country
        /// code come before the technical reference.
        /// </summary>
        internal static void CreateSeForeignAccountTranfer(ref string strBetaling, ref XmlNode objNode)
        {
            String strComma = "," + char.ConvertFromUtf32(34);
            string chrQuote = char.ConvertFromUtf32(34);
            //CMB0 blank record
            strBetaling = chrQuote + "CMUOSE" + chrQuote;
            //Afsender konto
            strBetaling = strBetaling + strComma + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + chrQuote;
            //Modtagerkonto
            strBetaling = strBetaling + strComma + objNode["Modtagerbankregnr"].InnerText + objNode["Modtagerbankkontonr"].InnerText + chrQuote;
            //Valuta
            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                // Counter-value currency first when present; otherwise Valutakode first and a
                // blank second field.
                strBetaling = strBetaling + strComma + objNode["Valutakode"].InnerText + chrQuote;
            }
            else
            {
                strBetaling = strBetaling + strComma + objNode["Modvaerdivalutakode"].InnerText + chrQuote;
            }
            //Bel?b
            strBetaling = strBetaling + strComma + objNode["Belob"].InnerText + chrQuote;
            //Modv?rdivalutakode
            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                strBetaling = strBetaling + strComma + objNode["Modvaerdivalutakode"].InnerText + chrQuote;
            }
            else
            {
                strBetaling = strBetaling + strComma + objNode["Valutakode"].InnerText + chrQuote;
            }
            //Betalingsdato
            strBetaling = strBetaling +
                          strComma +
                          objNode["Betalingsdato"].InnerText.Substring(6, 2) +
                          objNode["Betalingsdato"].InnerText.Substring(4, 2) +
                          objNode["Betalingsdato"].InnerText.Substring(0, 4) + chrQuote;
            //Udbetalingsmetode     
            switch (objNode["Kanal"].InnerText)
            {
                case "ALO":
                    // Almindelig
                    strBetaling = strBetaling + strComma + "1" + chrQuote;
                    break;
                case "TE":
                    // Telex
                    strBetaling = strBetaling + strComma + "2" + chrQuote;
                    break;
                case "EXP":
                    // Expres
                    strBetaling = strBetaling + strComma + "3" + chrQuote;
                    break;
                case "EUR":
                    // Eurexpres
                    strBetaling = strBetaling + strComma + "4" + chrQuote;
                    break;
                case "KON":
                    // Check konto i Norge
                    strBetaling = strBetaling + strComma + "5" + chrQuote;
                    break;
            }

            // Receiver block: name, address, postcode/town, country, bank name, bank address, bank
            // postcode/town, bank country and cost code.
            strBetaling = strBetaling + strComma + objNode["Modtagernavn"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtageradresse"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + TrimPostnrBy(objNode["Modtagerpostnr"].InnerText, objNode["Modtagerby"].InnerText) + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerland"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerbanknavn"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerbankadresse"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + TrimPostnrBy(objNode["Modtagerbankpostnr"].InnerText, objNode["Modtagerbankby"].InnerText) + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerbankland"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Omkostningskode1"].InnerText + chrQuote;
            int i = 0;
            //Advisering
            XmlNodeList Tekst;
            XmlNode TekstElement;
            Tekst = objNode["Advisering"].SelectNodes("Tekst");
            if (Tekst.Count > 0)
            {
                i = 0;
                do
                {
                    TekstElement = Tekst.Item(i);
                    strBetaling = strBetaling + strComma + TekstElement.InnerText + chrQuote;
                    i = i + 1;
                } while (i < Tekst.Count);
                // Four advice fields; a shortfall is filled with blanks.
                if (Tekst.Count < 4)
                {
                    // mangler blanke
                    i = 0;
                    do
                    {
                        strBetaling = strBetaling + strComma + chrQuote;
                        i = i + 1;
                    } while (i < 4 - Tekst.Count);
                }
            }
            else
            {
                i = 0;
                do
                {
                    strBetaling = strBetaling + strComma + chrQuote;
                    i = i + 1;
                } while (i < 4);
            }
            // Three bank messages, two blanks, the agreement number twice and the sender number.
            strBetaling = strBetaling + strComma + objNode["Bankmeddelelse1"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Bankmeddelelse2"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Bankmeddelelse3"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Kursaftalenummer"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Kursaftalenummer"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Afsendernummer"].InnerText + chrQuote;
            // Nine blank fields before the reference.
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;

            //Reference
            strBetaling = strBetaling + strComma + objNode["Afsenderreference"].InnerText + chrQuote;

            //MODTSENAVN
            strBetaling = strBetaling + strComma + Left(objNode["Modtagernavn"].InnerText,24) + chrQuote;
            //MODTADR1
            strBetaling = strBetaling + strComma + chrQuote;
            //MODTPBBY
            strBetaling = strBetaling + strComma + chrQuote;
            //INFOTEKST
            strBetaling = strBetaling + strComma + chrQuote;
            //SWIFT
            strBetaling = strBetaling + strComma + chrQuote;
            //INDF?RSEL
            strBetaling = strBetaling + strComma + chrQuote;
            //STATISTIK
            strBetaling = strBetaling + strComma + objNode["Kurstype"].InnerText + chrQuote;
            //LOKALNR
            strBetaling = strBetaling + strComma + chrQuote;
            //KANTTROD
            strBetaling = strBetaling + strComma + chrQuote;
            //Internationalt tjek
            strBetaling = strBetaling + strComma + chrQuote;
            //Fornyelsesdage
            strBetaling = strBetaling + strComma + chrQuote;

            // The receiver bank's SWIFT, bank code, bank number and bank country code.
            strBetaling = strBetaling + strComma + objNode["Modtagerbankswift"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerbankkode"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerbanknummer"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerbanklandekode"].InnerText + chrQuote;
            //Kategorikode
            strBetaling = strBetaling + strComma + objNode["Kategorikode"].InnerText + chrQuote;
            //Landekode til indberetning
            strBetaling = strBetaling + strComma + objNode["Modtagerhjemlandskode"].InnerText + chrQuote;
            //TekniskReference
            strBetaling = strBetaling + strComma + objNode["TekniskReference"].InnerText + chrQuote;
            //Kvitteringsanmodning
            strBetaling = strBetaling + strComma + objNode["KvitteringsAnmodning"].InnerText + chrQuote;
        }
        /// <summary>
        /// Writes a Swedish foreign check with record type CMUOSE and CHECK as the receiver.
        /// Betalingsmetode STC gives X and S23 a blank; Kanal DFA gives 1 and DFM 3. Values outside
        /// these lists add no field, so the field count depends on both.
        /// </summary>
        internal static void CreateSeForeignCheckTranfer(ref string strBetaling, ref XmlNode objNode)
        {
            String strComma = "," + char.ConvertFromUtf32(34);
            string chrQuote = char.ConvertFromUtf32(34);
            //CMB0 blank record
            strBetaling = chrQuote + "CMUOSE" + chrQuote;
            //Afsender konto
            strBetaling = strBetaling + strComma + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + chrQuote;
            //pladsholder for check
            strBetaling = strBetaling + strComma + "CHECK" + chrQuote;
            //Valuta, hvis modtager og afsender valuta er forskellig
            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                strBetaling = strBetaling + strComma + objNode["Valutakode"].InnerText + chrQuote;
            }
            else
            {
                strBetaling = strBetaling + strComma + objNode["Modvaerdivalutakode"].InnerText + chrQuote;
            }
            //Bel?b
            strBetaling = strBetaling + strComma + objNode["Belob"].InnerText + chrQuote;
            //Modv?rdivalutakode
            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                strBetaling = strBetaling + strComma + objNode["Modvaerdivalutakode"].InnerText + chrQuote;
            }
            else
            {
                strBetaling = strBetaling + strComma + objNode["Valutakode"].InnerText + chrQuote;
            }
            //Betalingsdato
            strBetaling = strBetaling +
                          strComma +
                          objNode["Betalingsdato"].InnerText.Substring(6, 2) +
                          objNode["Betalingsdato"].InnerText.Substring(4, 2) +
                          objNode["Betalingsdato"].InnerText.Substring(0, 4) + chrQuote;

            //Udbetalingsmetode (null gyldig i dette tilfælde)
            strBetaling = strBetaling + strComma + chrQuote;

            // Receiver name and address, then joined postcode/town and country.
            strBetaling = strBetaling + strComma + objNode["Modtagernavn"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtageradresse"].InnerText + chrQuote;

            //Udstedt til kontoland
            strBetaling = strBetaling + strComma + TrimPostnrBy(objNode["Modtagerpostnr"].InnerText, objNode["Modtagerby"].InnerText) + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerland"].InnerText + chrQuote;
            // Five blanks before the advice texts.
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;

            //Adviseringstekst, kan være 4 linjer med hver 35 tegn

            int i = 0;
            XmlNodeList Tekst;
            XmlNode TekstElement;
            Tekst = objNode["Advisering"].SelectNodes("Tekst");
            if (Tekst.Count > 0)
            {
                i = 0;
                do
                {
                    TekstElement = Tekst.Item(i);
                    strBetaling = strBetaling + strComma + TekstElement.InnerText + chrQuote;
                    i = i + 1;
                } while (i < Tekst.Count);
                // Pads to four advice fields.
                if (Tekst.Count < 4)
                {
                    // mangler blanke
                    i = 0;
                    do
                    {
                        strBetaling = strBetaling + strComma + chrQuote;
                        i = i + 1;
                    } while (i < 4 - Tekst.Count);
                }
            }
            else
            {
                i = 0;
                do
                {
                    strBetaling = strBetaling + strComma + chrQuote;
                    i = i + 1;
                } while (i < 4);
            }
            strBetaling = strBetaling + strComma + objNode["Bankmeddelelse1"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Bankmeddelelse2"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Bankmeddelelse3"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Kursaftalenummer"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Kursaftalenummer"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Afsendernummer"].InnerText + chrQuote;
            // Receiver country code, then eight blanks before the reference.
            strBetaling = strBetaling + strComma + objNode["Modtagerlandekode"].InnerText + chrQuote;

            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            //Reference
            strBetaling = strBetaling + strComma + objNode["Afsenderreference"].InnerText + chrQuote;
            // Receiver name cut to 24 characters, then a blank.
            strBetaling = strBetaling + strComma + Left(objNode["Modtagernavn"].InnerText, 24) + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            // STC writes X and S23 a blank field; any other method writes nothing.
            switch (objNode["Betalingsmetode"].InnerText)
            {
                case "STC":
                    strBetaling = strBetaling + strComma + "X" + chrQuote;
                    break;
                case "S23":
                    strBetaling = strBetaling + strComma + chrQuote;
                    break;
            }
            // DFA gives 1 and DFM 3; other channels add no field.
            switch (objNode["Kanal"].InnerText)
            {
                case "DFA":
                    strBetaling = strBetaling + strComma + "1" + chrQuote;
                    break;
                case "DFM":
                    strBetaling = strBetaling + strComma + "3" + chrQuote;
                    break;
            }
            // Two blanks, Kurstype, a blank, the cost code and six blanks before Kategorikode.
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Kurstype"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Omkostningskode1"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Kategorikode"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerhjemlandskode"].InnerText + chrQuote;
            
            strBetaling = strBetaling + strComma + objNode["TekniskReference"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["KvitteringsAnmodning"].InnerText + chrQuote;
        }
        /// <summary>
        /// Writes a German local transfer with record type CMDE. Betalingsmetode DEC is a check,
        /// with a blank receiver account and method C. DEO, DEE and DEI write the account and N, E
        /// or I. The receiver bank's SWIFT and number follow, and the cost code goes into the
        /// clearing position.
        /// </summary>
        internal static void CreateDeLocalForeignTranfer(ref string strBetaling, ref XmlNode objNode)
        {
            String strComma = "," + char.ConvertFromUtf32(34);
            string chrQuote = char.ConvertFromUtf32(34);

            // CMDE record maa kun bruges til DE
            strBetaling = chrQuote + "CMDE" + chrQuote;
            // Afsender konto
            strBetaling = strBetaling + strComma + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + chrQuote;
            // DEC blanks the receiver account. Every other method, even an unlisted one, writes
            // registration plus account number.
            switch (objNode["Betalingsmetode"].InnerText)
            {
                case "DEC":
                    strBetaling = strBetaling + strComma + chrQuote;
                    break;
                default:
                    strBetaling = strBetaling + strComma + objNode["Modtagerbankregnr"].InnerText + objNode["Modtagerbankkontonr"].InnerText + chrQuote;
                    break;
            }
            // Beløb
            strBetaling = strBetaling + strComma + objNode["Belob"].InnerText + chrQuote;
            // Betalingsdato
            strBetaling = strBetaling +
                          strComma +
                          objNode["Betalingsdato"].InnerText.Substring(6, 2) +
                          objNode["Betalingsdato"].InnerText.Substring(4, 2) +
                          objNode["Betalingsdato"].InnerText.Substring(0, 4) + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Valutakode"].InnerText + chrQuote;
            // Method letter. An unlisted Betalingsmetode writes the account above but no letter
            // here.
            switch (objNode["Betalingsmetode"].InnerText)
            {
                case "DEO":
                    // Udbetalingsmetode
                    strBetaling = strBetaling + strComma + "N" + chrQuote;
                    break;
                case "DEE":
                    // Udbetalingsmetode
                    strBetaling = strBetaling + strComma + "E" + chrQuote;
                    break;
                case "DEI":
                    // Udbetalingsmetode
                    strBetaling = strBetaling + strComma + "I" + chrQuote;
                    break;
                case "DEC":
                    // Udbetalingsmetode
                    strBetaling = strBetaling + strComma + "C" + chrQuote;
                    break;
            }
            // Modtagerbanken
            strBetaling = strBetaling + strComma + objNode["Modtagerbankswift"].InnerText + chrQuote;
            // Modtagerbanken
            strBetaling = strBetaling + strComma + objNode["Modtagerbanknummer"].InnerText + chrQuote;
            // Klarering
            strBetaling = strBetaling + strComma + objNode["Omkostningskode1"].InnerText + chrQuote;
            // Statistikkode
            strBetaling = strBetaling + strComma + chrQuote;
            // Valørdato
            strBetaling = strBetaling + strComma + chrQuote;
            // Omkostningskode
            strBetaling = strBetaling + strComma + chrQuote;
            // Afsenderadvis
            strBetaling = strBetaling + strComma + chrQuote;
            // Feri-ID TekstType1
            strBetaling = strBetaling + strComma + chrQuote;
            // Modtagernavn
            strBetaling = strBetaling + strComma + objNode["Modtagernavn"].InnerText + chrQuote;
            // Modtagevej
            strBetaling = strBetaling + strComma + objNode["Modtageradresse"].InnerText + chrQuote;
            // Modtagerpostnr
            strBetaling = strBetaling + strComma + TrimPostnrBy(objNode["Modtagerpostnr"].InnerText, objNode["Modtagerby"].InnerText) + chrQuote;
            // Modtagerland
            strBetaling = strBetaling + strComma + objNode["Modtagerland"].InnerText + chrQuote;
            // Reference
            strBetaling = strBetaling + strComma + objNode["Afsenderreference"].InnerText + chrQuote;
            // Debitorreference
            strBetaling = strBetaling + strComma + chrQuote;
            // Medddelse til modtager
            strBetaling = strBetaling + strComma + chrQuote;
            // Last nr
            strBetaling = strBetaling + strComma + chrQuote;
            // E?dle-ID
            strBetaling = strBetaling + strComma + chrQuote;
            // Dokumentdato
            strBetaling = strBetaling + strComma + chrQuote;
            // Six blanks, from the debtor reference through the document date, come before the
            // advice area.
            strBetaling = strBetaling + strComma + chrQuote;
            // Advisering
            XmlNodeList Tekst;
            XmlNode TekstElement;
            int i = 0;
            Tekst = objNode["Advisering"].SelectNodes("Tekst");
            i = 0;
            if (Tekst.Count > 0)
            {
                do
                {
                    TekstElement = Tekst.Item(i);
                    strBetaling = strBetaling + strComma + TekstElement.InnerText + chrQuote;
                    i = i + 1;
                } while (i < Tekst.Count);
            }
            // Pads the advice area to four fields, counting on from the number of texts written.
            // For example, 1 text is followed by 3 blanks.
            if (i < 4)
            {
                do
                {
                    strBetaling = strBetaling + strComma + chrQuote;
                    i = i + 1;
                } while (i < 4);
            }
            // TEKNISKREFERENCE
            strBetaling = strBetaling + strComma + objNode["TekniskReference"].InnerText + chrQuote;
            // Kvitteringsanmodning
            strBetaling = strBetaling + strComma + objNode["KvitteringsAnmodning"].InnerText + chrQuote;
        }
        /// <summary>
        /// Writes a UK local transfer with record type CMGB and a fixed version field 1.0. It
        /// carries the bank agreement number, the receiver's bank number plus account, and method
        /// B, C or F. Modtagerreference goes into one of two positions, depending on whether the
        /// method is the check type ULC.
        /// </summary>
        internal static void CreateGbLocalForeignTranfer(ref string strBetaling, ref XmlNode objNode)
        {
            String strComma = "," + char.ConvertFromUtf32(34);
            string chrQuote = char.ConvertFromUtf32(34);

            // CMGB record maa kun bruges til GB
            strBetaling = chrQuote + "CMGB" + chrQuote;
            // Fast 1.0
            strBetaling = strBetaling + strComma + "1.0" + chrQuote;
            // Afsenderen sender kontonummer+registreringsnumer eller IBAN nummer
            strBetaling = strBetaling + strComma + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + chrQuote;

            // Aftalenummer
            strBetaling = strBetaling + strComma + objNode["Bankaftalenummer"].InnerText + chrQuote;
            // Modtagerbankkonto
            strBetaling = strBetaling + strComma + objNode["Modtagerbanknummer"].InnerText + objNode["Modtagerbankkontonr"].InnerText + chrQuote;
            // Beløb
            strBetaling = strBetaling + strComma + objNode["Belob"].InnerText + chrQuote;
            // Betalingsdato
            strBetaling = strBetaling + strComma + FormatDate(objNode["Betalingsdato"].InnerText) + chrQuote;
            // Valuta
            strBetaling = strBetaling + strComma + objNode["Valutakode"].InnerText + chrQuote;
            // Udbetalingsmetode
            switch (objNode["Betalingsmetode"].InnerText)
            {
                // ULB gives B, ULC gives C and ULF gives F; other methods add no field.
                case "ULB":
                    // Bankkonto (Faster payment)
                    strBetaling = strBetaling + strComma + "B" + chrQuote;
                    break;
                case "ULC":
                    // Check
                    strBetaling = strBetaling + strComma + "C" + chrQuote;
                    break;
                case "ULF":
                    // Postkonto
                    strBetaling = strBetaling + strComma + "F" + chrQuote;
                    break;
            }

            // Modtagernavn
            strBetaling = strBetaling + strComma + objNode["Modtagernavn"].InnerText + chrQuote;
            // Reference
            strBetaling = strBetaling + strComma + objNode["Afsenderreference"].InnerText + chrQuote;

            // For methods other than ULC, Modtagerreference fills the first of two positions and
            // the second is blank; ULC does the reverse. For example, ULB gives reference then
            // blank, and ULC gives blank then reference.
            if (objNode["Betalingsmetode"].InnerText != "ULC")
            {
                strBetaling = strBetaling + strComma + objNode["Modtagerreference"].InnerText + chrQuote;
            }
            else
            {
                strBetaling = strBetaling + strComma + chrQuote;
            }

            if (objNode["Betalingsmetode"].InnerText != "ULC")
            {
                strBetaling = strBetaling + strComma + chrQuote;
            }
            else
            {
                strBetaling = strBetaling + strComma + objNode["Modtagerreference"].InnerText + chrQuote;
            }

            // The loop from 14 to 16 inclusive writes three blank fields.
            for (int i = 14; i <= 16; i++)
            {
                strBetaling = strBetaling + strComma + chrQuote;
            }
            // Firmanavn follows the three blanks.
            strBetaling = strBetaling + strComma + objNode["Firmanavn"].InnerText + chrQuote;
            // Teknisk ID
            strBetaling = strBetaling + strComma + objNode["TekniskReference"].InnerText + chrQuote;
            // Kvitteringsanmodning
            strBetaling = strBetaling + strComma + objNode["KvitteringsAnmodning"].InnerText + chrQuote;
            // A blank field closes the record after the receipt request.
            strBetaling = strBetaling + strComma + chrQuote;
        }
        /// <summary>
        /// Writes a Finnish local transfer with record type CMFI. Kanal2 goes in as the payout
        /// method, and Kanal FKS, FKM or FKR maps to S, U or R. After the fixed part, FKS appends
        /// customer number, document reference, document date and nine blanks. FKM appends twelve
        /// advice fields, and FKR or any other Kanal appends neither.
        /// </summary>
        internal static void CreateSuLocalForeignTranfer(ref string strBetaling, ref XmlNode objNode)
        {
            String strComma = "," + char.ConvertFromUtf32(34);
            string chrQuote = char.ConvertFromUtf32(34);

            // CMFI record maa kun bruges til FI
            strBetaling = chrQuote + "CMFI" + chrQuote;
            // Afsender konto
            strBetaling = strBetaling + strComma + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + chrQuote;
            // Modtagerbankkonto
            strBetaling = strBetaling + strComma + objNode["Modtagerbankregnr"].InnerText + objNode["Modtagerbankkontonr"].InnerText + chrQuote;

            // Beløb
            strBetaling = strBetaling + strComma + objNode["Belob"].InnerText + chrQuote;
            // Betalingsdato
            strBetaling = strBetaling +
                          strComma +
                          objNode["Betalingsdato"].InnerText.Substring(6, 2) +
                          objNode["Betalingsdato"].InnerText.Substring(4, 2) +
                          objNode["Betalingsdato"].InnerText.Substring(0, 4) + chrQuote;
            // Valuta
            strBetaling = strBetaling + strComma + objNode["Valutakode"].InnerText + chrQuote;
            //Udbetalingsmetode
            strBetaling = strBetaling + strComma + objNode["Kanal2"].InnerText + chrQuote;
            // Kanal
            switch (objNode["Kanal"].InnerText)
            {
                // FKM is written as U. Unlisted channels add no field.
                case "FKS":
                    strBetaling = strBetaling + strComma + "S" + chrQuote;
                    break;
                case "FKM":
                    strBetaling = strBetaling + strComma + "U" + chrQuote;
                    break;
                case "FKR":
                    strBetaling = strBetaling + strComma + "R" + chrQuote;
                    break;
            }

            // Klarering
            strBetaling = strBetaling + strComma + chrQuote;
            // Statistikkode
            strBetaling = strBetaling + strComma + chrQuote;
            // Valørdato
            strBetaling = strBetaling + strComma + chrQuote;
            // Omkostningskode
            strBetaling = strBetaling + strComma + chrQuote;
            // Afsenderadvis
            strBetaling = strBetaling + strComma + objNode["Afsenderadvis"].InnerText + chrQuote;
            // Feri-ID TekstType1
            strBetaling = strBetaling + strComma + objNode["Afsendertekst1"].InnerText + chrQuote;
            // Personal-ID TekstType2
            strBetaling = strBetaling + strComma + objNode["Afsendertekst2"].InnerText + chrQuote;
            // Modtagernavn
            strBetaling = strBetaling + strComma + chrQuote;
            // Modtagevej
            strBetaling = strBetaling + strComma + chrQuote;
            // Modtagerpostnr
            strBetaling = strBetaling + strComma + chrQuote;
            // Modtagerby
            strBetaling = strBetaling + strComma + chrQuote;
            // Reference
            strBetaling = strBetaling + strComma + objNode["Afsenderreference"].InnerText + chrQuote;
            // Debitorreference
            strBetaling = strBetaling + strComma + chrQuote;
            // Blank after the debtor reference.
            strBetaling = strBetaling + strComma + chrQuote;
            // Last nr
            strBetaling = strBetaling + strComma + chrQuote;
            // Edle-ID
            strBetaling = strBetaling + strComma + objNode["Debitoridentifikation"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;

            // The tail before the technical reference depends on Kanal. FKS and FKM both add
            // twelve fields when the advice has at most twelve texts.
            switch (objNode["Kanal"].InnerText)
            {
                case "FKS":
                    // Afsenderkundenummer, dokumentreference og dokumentdato
                    strBetaling = strBetaling + strComma + objNode["Afsenderkundenummer"].InnerText + chrQuote;
                    strBetaling = strBetaling + strComma + objNode["Dokumentreference"].InnerText + chrQuote;
                    // Dokumentdato is reordered like Betalingsdato and must have at least eight
                    // characters when Kanal is FKS.
                    strBetaling = strBetaling +
                                  strComma +
                                  objNode["Dokumentdato"].InnerText.Substring(6, 2) +
                                  objNode["Dokumentdato"].InnerText.Substring(4, 2) +
                                  objNode["Dokumentdato"].InnerText.Substring(0, 4) + chrQuote;
                    // Nine blanks fill the FKS block to twelve fields.
                    for (int j = 1; j <= 9; j++)
                    {
                        strBetaling = strBetaling + strComma + chrQuote;
                    }
                    break;
                case "FKM":
                    {
                        // Advisering
                        XmlNodeList Tekst;
                        XmlNode TekstElement;
                        // i ends at the number of texts written, and the next check pads it up to
                        // 12.
                        int i = 0;
                        Tekst = objNode["Advisering"].SelectNodes("Tekst");
                        i = 0;
                        if (Tekst.Count > 0)
                        {
                            do
                            {
                                TekstElement = Tekst.Item(i);
                                strBetaling = strBetaling + strComma + TekstElement.InnerText + chrQuote;
                                i = i + 1;
                            } while (i < Tekst.Count);
                        }
                        // For example, 4 texts leave 8 blanks; 12 or more texts add none.
                        if (i < 12)
                        {
                            do
                            {
                                strBetaling = strBetaling + strComma + chrQuote;
                                i = i + 1;
                            } while (i < 12);
                        }
                        break;
                    }
            }
            // TEKNISKREFERENCE
            strBetaling = strBetaling + strComma + objNode["TekniskReference"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["KvitteringsAnmodning"].InnerText + chrQuote;

        }
        /// <summary>
        /// Writes a Finnish foreign account transfer with record type CMUOFI and the same head as
        /// the other foreign account builders. Its tail has no sender number, Kategorikode or
        /// home-country code. After the exchange agreement number come ten blanks, the reference,
        /// six blanks, Kurstype, four blanks and the receiver bank's SWIFT group.
        /// </summary>
        internal static void CreateSuForeignAccountTranfer(ref string strBetaling, ref XmlNode objNode)
        {
            String strComma = "," + char.ConvertFromUtf32(34);
            string chrQuote = char.ConvertFromUtf32(34);
            //CMB0 blank record
            strBetaling = chrQuote + "CMUOFI" + chrQuote;
            //Afsender konto
            strBetaling = strBetaling + strComma + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + chrQuote;
            //Modtagerkonto
            strBetaling = strBetaling + strComma + objNode["Modtagerbankregnr"].InnerText + objNode["Modtagerbankkontonr"].InnerText + chrQuote;
            //Valuta
            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                // Counter-value currency first when present, otherwise Valutakode.
                strBetaling = strBetaling + strComma + objNode["Valutakode"].InnerText + chrQuote;
            }
            else
            {
                strBetaling = strBetaling + strComma + objNode["Modvaerdivalutakode"].InnerText + chrQuote;
            }
            //Bel?b
            strBetaling = strBetaling + strComma + objNode["Belob"].InnerText + chrQuote;
            //Modv?rdivalutakode
            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                strBetaling = strBetaling + strComma + objNode["Modvaerdivalutakode"].InnerText + chrQuote;
            }
            else
            {
                strBetaling = strBetaling + strComma + objNode["Valutakode"].InnerText + chrQuote;
            }
            //Betalingsdato
            strBetaling = strBetaling +
                          strComma +
                          objNode["Betalingsdato"].InnerText.Substring(6, 2) +
                          objNode["Betalingsdato"].InnerText.Substring(4, 2) +
                          objNode["Betalingsdato"].InnerText.Substring(0, 4) + chrQuote;

            //Udbetalingsmetode    
            switch (objNode["Kanal"].InnerText)
            {
                case "ALO":
                    // Almindelig
                    strBetaling = strBetaling + strComma + "1" + chrQuote;
                    break;
                case "TE":
                    // Telex
                    strBetaling = strBetaling + strComma + "2" + chrQuote;
                    break;
                case "EXP":
                    // Expres
                    strBetaling = strBetaling + strComma + "3" + chrQuote;
                    break;
                case "EUR":
                    // Eurexpres
                    strBetaling = strBetaling + strComma + "4" + chrQuote;
                    break;
                case "KON":
                    // Check konto i Norge
                    strBetaling = strBetaling + strComma + "5" + chrQuote;
                    break;
            }

            // Receiver block: name, address, postcode/town, country, then the bank's name,
            // address, postcode/town and country, and the cost code.
            strBetaling = strBetaling + strComma + objNode["Modtagernavn"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtageradresse"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + TrimPostnrBy(objNode["Modtagerpostnr"].InnerText, objNode["Modtagerby"].InnerText) + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerland"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerbanknavn"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerbankadresse"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + TrimPostnrBy(objNode["Modtagerbankpostnr"].InnerText, objNode["Modtagerbankby"].InnerText) + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerbankland"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Omkostningskode1"].InnerText + chrQuote;

            //Advisering
            int i = 0;
            XmlNodeList Tekst;
            XmlNode TekstElement;
            Tekst = objNode["Advisering"].SelectNodes("Tekst");
            if (Tekst.Count > 0)
            {
                i = 0;
                do
                {
                    TekstElement = Tekst.Item(i);
                    strBetaling = strBetaling + strComma + TekstElement.InnerText + chrQuote;
                    i = i + 1;
                } while (i < Tekst.Count);
                // Four advice fields; shortfall filled with blanks.
                if (Tekst.Count < 4)
                {
                    // mangler blanke
                    i = 0;
                    do
                    {
                        strBetaling = strBetaling + strComma + chrQuote;
                        i = i + 1;
                    } while (i < 4 - Tekst.Count);
                }
            }
            else
            {
                i = 0;
                do
                {
                    strBetaling = strBetaling + strComma + chrQuote;
                    i = i + 1;
                } while (i < 4);
            }
            // Bank messages 1 to 3, then two blanks.
            strBetaling = strBetaling + strComma + objNode["Bankmeddelelse1"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Bankmeddelelse2"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Bankmeddelelse3"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;

            strBetaling = strBetaling + strComma + objNode["Kursaftalenummer"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Kursaftalenummer"].InnerText + chrQuote;
            // Ten blank fields before the reference.
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Afsenderreference"].InnerText + chrQuote;
            // Six blanks, then Kurstype.
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Kurstype"].InnerText + chrQuote;
            // Four blanks before the SWIFT group.
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerbankswift"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerbankkode"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerbanknummer"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerbanklandekode"].InnerText + chrQuote;
            // The technical reference and receipt request close the record directly after the bank
            // country code.
            strBetaling = strBetaling + strComma + objNode["TekniskReference"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["KvitteringsAnmodning"].InnerText + chrQuote;
        }
        /// <summary>
        /// Writes a Finnish foreign check with record type CMUOFI and CHECK as the receiver.
        /// Betalingsmetode FTC gives X and F23 a blank; Kanal DFA gives 1 and DFM 3. Other values
        /// in either add no field.
        /// </summary>
        internal static void CreateSuForeignCheckTranfer(ref string strBetaling, ref XmlNode objNode)
        {
            String strComma = "," + char.ConvertFromUtf32(34);
            string chrQuote = char.ConvertFromUtf32(34);
            //CMB0 blank record
            strBetaling = chrQuote + "CMUOFI" + chrQuote;
            //Afsender konto
            strBetaling = strBetaling + strComma + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + chrQuote;
            //Check markering
            strBetaling = strBetaling + strComma + "CHECK" + chrQuote;
            //Valuta
            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                strBetaling = strBetaling + strComma + objNode["Valutakode"].InnerText + chrQuote;
            }
            else
            {
                strBetaling = strBetaling + strComma + objNode["Modvaerdivalutakode"].InnerText + chrQuote;
            }
            //Bel?b
            strBetaling = strBetaling + strComma + objNode["Belob"].InnerText + chrQuote;
            //Modv?rdivalutakode
            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                strBetaling = strBetaling + strComma + objNode["Modvaerdivalutakode"].InnerText + chrQuote;
            }
            else
            {
                strBetaling = strBetaling + strComma + objNode["Valutakode"].InnerText + chrQuote;
            }
            //Betalingsdato
            strBetaling = strBetaling +
                          strComma +
                          objNode["Betalingsdato"].InnerText.Substring(6, 2) +
                          objNode["Betalingsdato"].InnerText.Substring(4, 2) +
                          objNode["Betalingsdato"].InnerText.Substring(0, 4) + chrQuote;

            //Udbetalingsmetode    
            strBetaling = strBetaling + strComma + chrQuote;


            // Receiver name, address, joined postcode/town and country.
            strBetaling = strBetaling + strComma + objNode["Modtagernavn"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtageradresse"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + TrimPostnrBy(objNode["Modtagerpostnr"].InnerText, objNode["Modtagerby"].InnerText) + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerland"].InnerText + chrQuote;

            // Five blanks before the advice texts.
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            //Advisering
            int i = 0;
            XmlNodeList Tekst;
            XmlNode TekstElement;
            Tekst = objNode["Advisering"].SelectNodes("Tekst");
            if (Tekst.Count > 0)
            {
                i = 0;
                do
                {
                    TekstElement = Tekst.Item(i);
                    strBetaling = strBetaling + strComma + TekstElement.InnerText + chrQuote;
                    i = i + 1;
                } while (i < Tekst.Count);
                // Four advice fields; for example, 3 texts add one blank.
                if (Tekst.Count < 4)
                {
                    // mangler blanke
                    i = 0;
                    do
                    {
                        strBetaling = strBetaling + strComma + chrQuote;
                        i = i + 1;
                    } while (i < 4 - Tekst.Count);
                }
            }
            else
            {
                i = 0;
                do
                {
                    strBetaling = strBetaling + strComma + chrQuote;
                    i = i + 1;
                } while (i < 4);
            }
            strBetaling = strBetaling + strComma + objNode["Bankmeddelelse1"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Bankmeddelelse2"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Bankmeddelelse3"].InnerText + chrQuote;
            // Kategorikode, Indforsel, the agreement number twice, the sender number and the
            // receiver country code, then eight blanks.
            strBetaling = strBetaling + strComma + objNode["Kategorikode"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Indforsel"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Kursaftalenummer"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Kursaftalenummer"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Afsendernummer"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerlandekode"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Afsenderreference"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            // FTC gives X, F23 a blank, and other methods no field.
            switch (objNode["Betalingsmetode"].InnerText)
            {
                case "FTC":
                    strBetaling = strBetaling + strComma + "X" + chrQuote;
                    break;
                case "F23":
                    strBetaling = strBetaling + strComma + chrQuote;
                    break;
            }
            // DFA gives 1 and DFM 3; other channels add no field.
            switch (objNode["Kanal"].InnerText)
            {
                case "DFA":
                    strBetaling = strBetaling + strComma + "1" + chrQuote;
                    break;
                case "DFM":
                    strBetaling = strBetaling + strComma + "3" + chrQuote;
                    break;
            }
            // Two blanks, Kurstype, a blank, the cost code and six blanks before the technical
            // reference.
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Kurstype"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Omkostningskode1"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + objNode["TekniskReference"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["KvitteringsAnmodning"].InnerText + chrQuote;

        }
        /// <summary>
        /// Writes a German foreign account transfer with record type CMUODE. Kanal knows only ALO,
        /// EXP and KON, with codes 1, 3 and 5. After the advice come seventeen blanks, the
        /// reference and eleven blanks, then the SWIFT, bank code and bank number fields, a blank,
        /// and the closing reference and receipt request.
        /// </summary>
        internal static void CreateDeForeignAccountTranfer(ref string strBetaling, ref XmlNode objNode)
        {
            String strComma = "," + char.ConvertFromUtf32(34);
            string chrQuote = char.ConvertFromUtf32(34);
            //CMB0 blank record
            strBetaling = chrQuote + "CMUODE" + chrQuote;
            //Afsender konto
            strBetaling = strBetaling + strComma + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + chrQuote;
            //Modtagerkonto
            strBetaling = strBetaling + strComma + objNode["Modtagerbankregnr"].InnerText + objNode["Modtagerbankkontonr"].InnerText + chrQuote;
            //Valuta
            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                // Counter-value currency first when present, otherwise Valutakode.
                strBetaling = strBetaling + strComma + objNode["Valutakode"].InnerText + chrQuote;
            }
            else
            {
                strBetaling = strBetaling + strComma + objNode["Modvaerdivalutakode"].InnerText + chrQuote;
            }
            //Bel?b
            strBetaling = strBetaling + strComma + objNode["Belob"].InnerText + chrQuote;
            //Modv?rdivalutakode
            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                strBetaling = strBetaling + strComma + objNode["Modvaerdivalutakode"].InnerText + chrQuote;
            }
            else
            {
                strBetaling = strBetaling + strComma + objNode["Valutakode"].InnerText + chrQuote;
            }
            //Betalingsdato
            strBetaling = strBetaling +
                          strComma +
                          objNode["Betalingsdato"].InnerText.Substring(6, 2) +
                          objNode["Betalingsdato"].InnerText.Substring(4, 2) +
                          objNode["Betalingsdato"].InnerText.Substring(0, 4) + chrQuote;

            //Udbetalingsmetode
            switch (objNode["Kanal"].InnerText)
            {
                // TE and EUR, which the other foreign builders accept, add no field here.
                case "ALO":
                    // Almindelig
                    strBetaling = strBetaling + strComma + "1" + chrQuote;
                    break;
                case "EXP":
                    // Expres
                    strBetaling = strBetaling + strComma + "3" + chrQuote;
                    break;
                case "KON":
                    // Check konto i Norge
                    strBetaling = strBetaling + strComma + "5" + chrQuote;
                    break;
            }

            // Receiver block identical to the other foreign account builders: nine fields
            // including the cost code.
            strBetaling = strBetaling + strComma + objNode["Modtagernavn"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtageradresse"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + TrimPostnrBy(objNode["Modtagerpostnr"].InnerText, objNode["Modtagerby"].InnerText) + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerland"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerbanknavn"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerbankadresse"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + TrimPostnrBy(objNode["Modtagerbankpostnr"].InnerText, objNode["Modtagerbankby"].InnerText) + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerbankland"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Omkostningskode1"].InnerText + chrQuote;

            //Advisering
            int i = 0;
            XmlNodeList Tekst;
            XmlNode TekstElement;
            Tekst = objNode["Advisering"].SelectNodes("Tekst");
            if (Tekst.Count > 0)
            {
                i = 0;
                do
                {
                    TekstElement = Tekst.Item(i);
                    strBetaling = strBetaling + strComma + TekstElement.InnerText + chrQuote;
                    i = i + 1;
                } while (i < Tekst.Count);
                // Four advice fields; shortfall filled with blanks.
                if (Tekst.Count < 4)
                {
                    // mangler blanke
                    i = 0;
                    do
                    {
                        strBetaling = strBetaling + strComma + chrQuote;
                        i = i + 1;
                    } while (i < 4 - Tekst.Count);
                }
            }
            else
            {
                i = 0;
                do
                {
                    strBetaling = strBetaling + strComma + chrQuote;
                    i = i + 1;
                } while (i < 4);
            }
            // Seventeen blank fields before the sender reference.
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Afsenderreference"].InnerText + chrQuote;
            // Eleven blanks before the SWIFT group.
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerbankswift"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerbankkode"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerbanknummer"].InnerText + chrQuote;
            // Blank where the other builders write the bank country code.
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + objNode["TekniskReference"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["KvitteringsAnmodning"].InnerText + chrQuote;
        }

        /// <summary>
        /// Writes a UK foreign account transfer with record type CMUOGB and fixed version 1.0.
        /// Sender and receiver accounts use the IBAN elements when they are present and non-empty.
        /// Kanal UUK marks a payment with full receiver-bank details and advice texts; every other
        /// Kanal writes the receiver as two combined name/address fields. Several later fields
        /// depend on UUK or UTC, and the technical reference is cut to 24 characters.
        /// </summary>
        internal static void CreateGbForeignAccountTranfer(ref string strBetaling, ref XmlNode objNode)
        {
            String strComma = "," + char.ConvertFromUtf32(34);
            string chrQuote = char.ConvertFromUtf32(34);
            // CMB0 blank record
            strBetaling = chrQuote + "CMUOGB" + chrQuote;
            // Fast 1.0
            strBetaling = strBetaling + strComma + "1.0" + chrQuote;

            // Remitterende konto. Kontonummer eller IBAN
            if (objNode["Afsenderbankiban"] != null && objNode["Afsenderbankiban"].InnerText != "")
            {
                // The IBAN element may be absent from the node. Registration plus account number
                // is used only when it is missing or empty.
                strBetaling = strBetaling + strComma + objNode["Afsenderbankiban"].InnerText + chrQuote;
            }
            else
            {
                strBetaling = strBetaling +
                              strComma + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + chrQuote;
            }

            // Modtagerkonto. Kontonummer eller IBAN
            if (objNode["ModtagerbankIBAN"] != null && objNode["ModtagerbankIBAN"].InnerText != "")
            {
                // Same rule for the receiver: ModtagerbankIBAN when present and non-empty,
                // otherwise registration plus account.
                strBetaling = strBetaling + strComma + objNode["ModtagerbankIBAN"].InnerText + chrQuote;
            }
            else
            {
                strBetaling = strBetaling +
                              strComma + objNode["Modtagerbankregnr"].InnerText + objNode["Modtagerbankkontonr"].InnerText + chrQuote;
            }
            // Valuta
            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                // Counter-value currency first when present; otherwise Valutakode first and a
                // blank second field.
                strBetaling = strBetaling + strComma + objNode["Valutakode"].InnerText + chrQuote;
            }
            else
            {
                strBetaling = strBetaling + strComma + objNode["Modvaerdivalutakode"].InnerText + chrQuote;
            }
            // Beløb
            strBetaling = strBetaling + strComma + objNode["Belob"].InnerText + chrQuote;
            if (objNode["Modvaerdivalutakode"].InnerText == "")
            {
                strBetaling = strBetaling + strComma + objNode["Modvaerdivalutakode"].InnerText + chrQuote;
            }
            else
            {
                strBetaling = strBetaling + strComma + objNode["Valutakode"].InnerText + chrQuote;
            }
            //Betalingsdato
            strBetaling = strBetaling + strComma + FormatDate(objNode["Betalingsdato"].InnerText) + chrQuote;
            // Udbetalingsmetode
            switch (objNode["Kanal"].InnerText)
            {
                // ALO and an empty Kanal both give 1, EXP gives 2, UTC and U23 give 3, and KON
                // gives 4. UUK has no case here and adds no field, like any unlisted value.
                case "ALO":
                case "":
                    // Almindelig
                    strBetaling = strBetaling + strComma + "1" + chrQuote;
                    break;
                case "EXP":
                    // Expres
                    strBetaling = strBetaling + strComma + "2" + chrQuote;
                    break;
                case "UTC":
                case "U23":
                    // Telex
                    strBetaling = strBetaling + strComma + "3" + chrQuote;
                    break;
                case "KON":
                    // Check konto i Norge
                    strBetaling = strBetaling + strComma + "4" + chrQuote;
                    break;
            }

            // Both branches write thirteen fields when there are at most four advice texts: nine
            // receiver and bank fields plus four advice fields, or two combined fields plus eleven
            // blanks.
            if (objNode["Kanal"].InnerText == "UUK")
            {
                // Modtagernavn
                strBetaling = strBetaling + strComma + objNode["Modtagernavn"].InnerText + chrQuote;
                strBetaling = strBetaling + strComma + objNode["Modtageradresse"].InnerText + chrQuote;
                strBetaling = strBetaling + strComma + TrimPostnrBy(objNode["Modtagerpostnr"].InnerText, objNode["Modtagerby"].InnerText) + chrQuote;
                strBetaling = strBetaling + strComma + objNode["Modtagerland"].InnerText + chrQuote;
                strBetaling = strBetaling + strComma + objNode["Modtagerbanknavn"].InnerText + chrQuote;
                strBetaling = strBetaling + strComma + objNode["Modtagerbankadresse"].InnerText + chrQuote;
                strBetaling = strBetaling + strComma + TrimPostnrBy(objNode["Modtagerbankpostnr"].InnerText, objNode["Modtagerbankby"].InnerText) + chrQuote;
                strBetaling = strBetaling + strComma + objNode["Modtagerbankland"].InnerText + chrQuote;
                strBetaling = strBetaling + strComma + objNode["Omkostningskode1"].InnerText + chrQuote;
                //Advisering

                XmlNodeList Tekst;
                XmlNode TekstElement;
                int i;
                // Advisering is read only on the UUK path.
                Tekst = objNode["Advisering"].SelectNodes("Tekst");
                if (Tekst.Count > 0)
                {
                    i = 0;
                    do
                    {
                        TekstElement = Tekst.Item(i);
                        strBetaling = strBetaling + strComma + TekstElement.InnerText + chrQuote;
                        i = i + 1;
                    } while (i < Tekst.Count);
                    // Four advice fields; a shortfall becomes blanks.
                    if (Tekst.Count < 4)
                    {
                        // tilføj blanke
                        i = 0;
                        do
                        {
                            strBetaling = strBetaling + strComma + chrQuote;
                            i = i + 1;
                        } while (i < 4 - Tekst.Count);
                    }
                }
                else
                {
                    i = 0;
                    do
                    {
                        strBetaling = strBetaling + strComma + chrQuote;
                        i = i + 1;
                    } while (i < 4);
                }
            }
            else
            {
                // Modtageradresse (DDA)
                strBetaling = strBetaling +
                              strComma +
                              objNode["Modtagernavn"].InnerText + ", " + objNode["Modtageradresse"].InnerText + chrQuote;
                // Postnr-bynavn-land (DDA)
                strBetaling = strBetaling +
                              strComma +
                              objNode["Modtagerpostnr"].InnerText + " " + objNode["Modtagerby"]?.InnerText + ", " + objNode["Modtagerland"]?.InnerText + chrQuote;

                // mangler blanke
                for (int j = 12; j <= 22; j++)
                {
                    // j runs from 12 to 22 inclusive: eleven blanks. Modtagerby and Modtagerland
                    // are read with ?. above, so a missing element adds an empty string instead of
                    // throwing. For example, postcode 1234 with neither element gives the field
                    // 1234 followed by a space and ", ".
                    strBetaling = strBetaling + strComma + chrQuote;
                }
            }

            // Bankmeddelelser
            strBetaling = strBetaling + strComma + objNode["Bankmeddelelse1"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Bankmeddelelse2"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Bankmeddelelse3"].InnerText + chrQuote;
            // Valutakurs/aftale
            strBetaling = strBetaling + strComma + objNode["Kursaftalenummer"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Kursaftalenummer"].InnerText + chrQuote;
            // Interfilenr
            strBetaling = strBetaling + strComma + objNode["Afsenderreference"].InnerText + chrQuote;
            // UTC gives an X flag. U23, which shares payout code 3 above, gets a blank here.
            if (objNode["Kanal"].InnerText == "UTC")
            {
                strBetaling = strBetaling + strComma + "X" + chrQuote;
            }
            else
            {
                strBetaling = strBetaling + strComma + chrQuote;
            }
            if (objNode["Kanal"].InnerText != "UUK")
            {
                // Outside UUK, Kanal2 DMA gives 1 and any other value gives 2; UUK gets a blank.
                if (objNode["Kanal2"].InnerText == "DMA")
                {
                    strBetaling = strBetaling + strComma + "1" + chrQuote;
                }
                else
                {
                    strBetaling = strBetaling + strComma + "2" + chrQuote;
                }
            }
            else
            {
                strBetaling = strBetaling + strComma + chrQuote;
            }

            // Statistikkode
            strBetaling = strBetaling + strComma + objNode["Kurstype"]?.InnerText + chrQuote;

            // Kurstype was just written with ?., so a missing element gives an empty field there.
            // On the non-UUK path it is written again without ?. and so must exist.
            if (objNode["Kanal"].InnerText != "UUK")
            {
                strBetaling = strBetaling + strComma + objNode["Kurstype"].InnerText + chrQuote;
            }
            else
            {
                strBetaling = strBetaling + strComma + chrQuote;
            }

            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            // Only UUK writes the receiver bank's SWIFT.
            if (objNode["Kanal"].InnerText == "UUK")
            {
                // Bankens SWIFT kode
                strBetaling = strBetaling + strComma + objNode["Modtagerbankswift"].InnerText + chrQuote;
            }
            else
            {
                strBetaling = strBetaling + strComma + chrQuote;
            }

            // Bank code and national bank number are filled only for UUK with a non-empty bank
            // number; otherwise two blanks are written.
            if (objNode["Kanal"].InnerText == "UUK" && objNode["Modtagerbanknummer"].InnerText != "")
            {
                // Bankkode
                strBetaling = strBetaling + strComma + objNode["Modtagerbankkode"].InnerText + chrQuote;
                // Bankens nationale bankident
                strBetaling = strBetaling + strComma + objNode["Modtagerbanknummer"].InnerText + chrQuote;
            }
            else
            {
                strBetaling = strBetaling + strComma + chrQuote;
                strBetaling = strBetaling + strComma + chrQuote;
            }

            // Modtagerbankkode is written here for every Kanal, whatever the branch above chose,
            // followed by a blank.
            strBetaling = strBetaling + strComma + objNode["Modtagerbankkode"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;

            // Den unikke id for betalingen
            strBetaling = strBetaling + strComma + Left(objNode["TekniskReference"].InnerText, 24) + chrQuote;
            // Kvitteringsanmodning
            strBetaling = strBetaling + strComma + objNode["KvitteringsAnmodning"].InnerText + chrQuote;
        }

        /// <summary>
        /// Writes a US local account transfer with record type CMUS. The receiver field is
        /// Modtagerbankkontonr alone, Kanal is copied unchanged as the payout method, and
        /// Omkostningskode1 1 or 2 becomes D or A. The record ends with the receiver bank's SWIFT,
        /// number, name, address, postcode/town and country.
        /// </summary>
        internal static void CreateUSLocalAccountTranfer(ref string strBetaling, ref XmlNode objNode)
        {
            String strComma = "," + char.ConvertFromUtf32(34);
            string chrQuote = char.ConvertFromUtf32(34);

            // CMUS record
            strBetaling = chrQuote + "CMUS" + chrQuote;
            // Afsender konto
            strBetaling = strBetaling + strComma + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + chrQuote;
            // Modtager konto
            strBetaling = strBetaling + strComma + objNode["Modtagerbankkontonr"].InnerText + chrQuote;
            // Beløb
            strBetaling = strBetaling + strComma + objNode["Belob"].InnerText + chrQuote;
            // Betalingsdato
            strBetaling = strBetaling + strComma + FormatDate(objNode["Betalingsdato"].InnerText) + chrQuote;
            // Valuta
            strBetaling = strBetaling + strComma + objNode["Valutakode"].InnerText + chrQuote;
            // Udbetalingsmetode
            strBetaling = strBetaling + strComma + objNode["Kanal"].InnerText + chrQuote;
            // Modværdivalutakode
            strBetaling = strBetaling + strComma + chrQuote;
            // Two blanks, for the counter-value currency and the next position.
            strBetaling = strBetaling + strComma + chrQuote;
            // Omkostningskode
            switch (objNode["Omkostningskode1"].InnerText)
            {
                // 1 gives D and 2 gives A. Any other cost code adds no field.
                case "1":
                    strBetaling = strBetaling + strComma + "D" + chrQuote;
                    break;
                case "2":
                    strBetaling = strBetaling + strComma + "A" + chrQuote;
                    break;
            }

            // Sendesensbankregnraktiv
            strBetaling = strBetaling + strComma + chrQuote;
            // Leverandørnr
            strBetaling = strBetaling + strComma + chrQuote;
            // Fakturanr
            strBetaling = strBetaling + strComma + chrQuote;
            // Interfilenr
            strBetaling = strBetaling + strComma + chrQuote;
            // Five blanks in all, from the active sender registration field up to here.
            strBetaling = strBetaling + strComma + chrQuote;

            // Modtagernavn(formateret)
            strBetaling = strBetaling + strComma + objNode["Modtagernavn"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtageradresse"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + TrimPostnrBy(objNode["Modtagerpostnr"].InnerText, objNode["Modtagerby"].InnerText) + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerland"].InnerText + chrQuote;

            // Reference
            strBetaling = strBetaling + strComma + chrQuote;
            // Betalingsreference
            strBetaling = strBetaling + strComma + Left(objNode["Modtagernavn"].InnerText, 24) + chrQuote;
            // Kategortkode
            strBetaling = strBetaling + strComma + chrQuote;
            // Afsendernr
            strBetaling = strBetaling + strComma + chrQuote;
            // Leverandørnr
            strBetaling = strBetaling + strComma + chrQuote;
            // Five blanks from the category code onward, before the advice texts.
            strBetaling = strBetaling + strComma + chrQuote;
            strBetaling = strBetaling + strComma + chrQuote;
            // Advisering
            XmlNodeList Tekst;
            XmlNode TekstElement;
            Tekst = objNode["Advisering"].SelectNodes("Tekst");
            if (Tekst.Count > 0)
            {
                // i is declared inside each branch, so the padding restarts at 0 and counts 4
                // minus the number of texts.
                int i = 0;
                do
                {
                    TekstElement = Tekst.Item(i);
                    strBetaling = strBetaling + strComma + TekstElement.InnerText + chrQuote;
                    i = i + 1;
                } while (i < Tekst.Count);

                if (Tekst.Count < 4)
                {
                    // mangler blanke
                    i = 0;
                    do
                    {
                        strBetaling = strBetaling + strComma + chrQuote;
                        i = i + 1;
                    } while (i < 4 - Tekst.Count);
                }
            }
            else
            {
                // No texts: four blanks.
                int i = 0;
                do
                {
                    strBetaling = strBetaling + strComma + chrQuote;
                    i = i + 1;
                } while (i < 4);
            }
            // Bankens SWIFT kode
            strBetaling = strBetaling + strComma + objNode["Modtagerbankswift"].InnerText + chrQuote;
            // Bankens nationale bankident
            strBetaling = strBetaling + strComma + objNode["Modtagerbanknummer"].InnerText + chrQuote;
            // Modtagerbankens navn
            strBetaling = strBetaling + strComma + objNode["Modtagerbanknavn"].InnerText + chrQuote;
            // Modtagerbankens adresse
            strBetaling = strBetaling + strComma + objNode["Modtagerbankadresse"].InnerText + chrQuote;
            // The receiver bank's postcode and town, joined by TrimPostnrBy.
            strBetaling = strBetaling + strComma + TrimPostnrBy(objNode["Modtagerbankpostnr"].InnerText, objNode["Modtagerbankby"].InnerText) + chrQuote;
            // Modtagerbankens land
            strBetaling = strBetaling + strComma + objNode["Modtagerbankland"].InnerText + chrQuote;
        }
        /// <summary>
        /// Writes an abroad account transfer with record type CMOO0400. Unlike the other foreign
        /// builders, it writes Valutakode directly without counter-value logic, writes the
        /// formatted date twice, and copies Kanal, Omkostningskode1 and Gebyrkontonr unchanged.
        /// Receiver, advice and receiver-bank blocks follow, then four blanks and the closing
        /// reference fields.
        /// </summary>
        internal static void CreateAbroadAccountTranfer(ref string strBetaling, ref XmlNode objNode)
        {
            String strComma = "," + char.ConvertFromUtf32(34);
            string chrQuote = char.ConvertFromUtf32(34);

            // CMB0 blank record
            strBetaling = chrQuote + "CMOO0400" + chrQuote;
            // Afsender konto
            strBetaling = strBetaling + strComma + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + chrQuote;
            // Modtagerkonto
            strBetaling = strBetaling + strComma + objNode["Modtagerbankregnr"].InnerText + objNode["Modtagerbankkontonr"].InnerText + chrQuote;

            // Valuta
            strBetaling = strBetaling + strComma + objNode["Valutakode"].InnerText + chrQuote;
            // Beløb
            strBetaling = strBetaling + strComma + objNode["Belob"].InnerText + chrQuote;

            // Betalingsdato
            strBetaling = strBetaling + strComma + FormatDate(objNode["Betalingsdato"].InnerText) + chrQuote;
            // The same formatted payment date, written a second time into the next field.
            strBetaling = strBetaling + strComma + FormatDate(objNode["Betalingsdato"].InnerText) + chrQuote;

            // Udbetalingsmetode
            strBetaling = strBetaling + strComma + objNode["Kanal"].InnerText + chrQuote;
            // Kanal2
            strBetaling = strBetaling + strComma + objNode["Omkostningskode1"].InnerText + chrQuote;
            // Kanal3
            strBetaling = strBetaling + strComma + objNode["Gebyrkontonr"].InnerText + chrQuote;

            // Interfilenr
            strBetaling = strBetaling + strComma + objNode["Afsenderreference"].InnerText + chrQuote;
            // Modtagernavn
            strBetaling = strBetaling + strComma + objNode["Modtagernavn"].InnerText + chrQuote;
            // Modtageradresse
            strBetaling = strBetaling + strComma + objNode["Modtageradresse"].InnerText + chrQuote;
            // Second address line, then joined postcode/town.
            strBetaling = strBetaling + strComma + objNode["Modtageradresse2"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + TrimPostnrBy(objNode["Modtagerpostnr"].InnerText, objNode["Modtagerby"].InnerText) + chrQuote;

            // Advisering
            XmlNodeList Tekst;
            XmlNode TekstElement;
            Tekst = objNode["Advisering"].SelectNodes("Tekst");
            if (Tekst.Count > 0)
            {
                // i is declared per branch; the texts are followed by blanks up to four fields.
                int i = 0;
                do
                {
                    TekstElement = Tekst.Item(i);
                    strBetaling = strBetaling + strComma + TekstElement.InnerText + chrQuote;
                    i = i + 1;
                } while (i < Tekst.Count);

                if (Tekst.Count < 4)
                {
                    // mangler blanke
                    i = 0;
                    do
                    {
                        strBetaling = strBetaling + strComma + chrQuote;
                        i = i + 1;
                    } while (i < 4 - Tekst.Count);
                }
            }
            else
            {
                int i = 0;
                do
                {
                    strBetaling = strBetaling + strComma + chrQuote;
                    i = i + 1;
                } while (i < 4);
            }

            // Bankens SWIFT kode
            strBetaling = strBetaling + strComma + objNode["Modtagerbankswift"].InnerText + chrQuote;
            // Bankens nationale bankident
            strBetaling = strBetaling + strComma + objNode["Modtagerbankkode"].InnerText + chrQuote;
            // National bank number after the bank code; then the bank's name, address,
            // postcode/town and country.
            strBetaling = strBetaling + strComma + objNode["Modtagerbanknummer"].InnerText + chrQuote;
            // Modtager bankens navn
            strBetaling = strBetaling + strComma + objNode["Modtagerbanknavn"].InnerText + chrQuote;
            // Modtager bankens adresse
            strBetaling = strBetaling + strComma + objNode["Modtagerbankadresse"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + TrimPostnrBy(objNode["Modtagerbankpostnr"].InnerText, objNode["Modtagerbankby"].InnerText) + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtagerbankland"].InnerText + chrQuote;
            //Bankmeddelelse
            strBetaling = strBetaling + strComma + objNode["Bankmeddelelse1"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Bankmeddelelse2"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Bankmeddelelse3"].InnerText + chrQuote;

            // insertdato
            strBetaling = strBetaling + strComma + chrQuote;
            // insertklokkeslæt
            strBetaling = strBetaling + strComma + chrQuote;
            // TerminalID
            strBetaling = strBetaling + strComma + chrQuote;
            // Sessionspuje-ID
            strBetaling = strBetaling + strComma + chrQuote;
            // TekniskRef
            strBetaling = strBetaling + strComma + objNode["TekniskReference"].InnerText + chrQuote;
            // KvitteringsAnmodning
            strBetaling = strBetaling + strComma + objNode["KvitteringsAnmodning"].InnerText + chrQuote;
        }
        /// <summary>
        /// Writes an abroad check with record type CMOO0400 and CHECK as the receiver. Its head
        /// matches CreateAbroadAccountTranfer, except that the first date field carries
        /// Betalingsdato as given and only the second is reordered. The receiver-bank block and the
        /// insert and session fields are all written as fourteen blanks.
        /// </summary>
        internal static void CreateAbroadCheckTranfer(ref string strBetaling, ref XmlNode objNode)
        {
            String strComma = "," + char.ConvertFromUtf32(34);
            string chrQuote = char.ConvertFromUtf32(34);

            // CMB0 blank record
            strBetaling = chrQuote + "CMOO0400" + chrQuote;
            // Afsender konto
            strBetaling = strBetaling + strComma + objNode["Afsenderbankregnr"].InnerText + objNode["Afsenderbankkontonr"].InnerText + chrQuote;
            // pladsholder for check
            strBetaling = strBetaling + strComma + "CHECK" + chrQuote;

            // Valuta
            strBetaling = strBetaling + strComma + objNode["Valutakode"].InnerText + chrQuote;
            // Beløb
            strBetaling = strBetaling + strComma + objNode["Belob"].InnerText + chrQuote;

            // Betalingsdato
            strBetaling = strBetaling + strComma + objNode["Betalingsdato"].InnerText + chrQuote;
            // The first date field is unformatted and this one is reordered by FormatDate. For
            // example, 12345678 is followed by 78561234.
            strBetaling = strBetaling + strComma + FormatDate(objNode["Betalingsdato"].InnerText) + chrQuote;
            // Udbetalingsmetode  
            strBetaling = strBetaling + strComma + objNode["Kanal"].InnerText + chrQuote;
            // Kanal2
            strBetaling = strBetaling + strComma + objNode["Omkostningskode1"].InnerText + chrQuote;
            // Kanal3
            strBetaling = strBetaling + strComma + objNode["Gebyrkontonr"].InnerText + chrQuote;
            //Interfilenr
            strBetaling = strBetaling + strComma + objNode["Afsenderreference"].InnerText + chrQuote;
            // Modtagernavn
            strBetaling = strBetaling + strComma + objNode["Modtagernavn"].InnerText + chrQuote;
            // Modtageradresse
            strBetaling = strBetaling + strComma + objNode["Modtageradresse"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + objNode["Modtageradresse2"].InnerText + chrQuote;
            strBetaling = strBetaling + strComma + TrimPostnrBy(objNode["Modtagerpostnr"].InnerText, objNode["Modtagerby"].InnerText) + chrQuote;

            //Adviseringstekst
            XmlNodeList Tekst;
            XmlNode TekstElement;
            // The advice texts are padded to four fields as in the account variant.
            int i = 0;
            Tekst = objNode["Advisering"].SelectNodes("Tekst");
            if (Tekst.Count > 0)
            {
                i = 0;
                do
                {
                    TekstElement = Tekst.Item(i);
                    strBetaling = strBetaling + strComma + TekstElement.InnerText + chrQuote;
                    i = i + 1;
                } while (i < Tekst.Count);

                if (Tekst.Count < 4)
                {
                    // mangler blanke
                    i = 0;
                    do
                    {
                        strBetaling = strBetaling + strComma + chrQuote;
                        i = i + 1;
                    } while (i < 4 - Tekst.Count);
                }
            }
            else
            {
                i = 0;
                do
                {
                    strBetaling = strBetaling + strComma + chrQuote;
                    i = i + 1;
                } while (i < 4);
            }

            // Modtagerbankskontonr
            // Modtagerbankens swifkode
            // Modtagerbankens kode
            // Modtagrbankens nationsle bankident
            // Modtagerbankens navn
            // Modtagerbankens adresse
            // Modtagerbankens postnr + by
            // Modtagerbankens landet
            // Modtagerbankens meddelelse
            // spaces
            // insertdato
            // insert klokkeslæt
            // TerminalID
            // Sessionspuje-id

            i = 0;
            // Fourteen blanks, one for each position named in the comments above.
            do
            {
                strBetaling = strBetaling + strComma + chrQuote;
                i = i + 1;
            } while (i < 14);

            // Unik refenrece
            strBetaling = strBetaling + strComma + objNode["TekniskReference"].InnerText + chrQuote;
            // Kvitteringsanmodning
            strBetaling = strBetaling + strComma + objNode["KvitteringsAnmodning"].InnerText + chrQuote;
        }
        /// <summary>
        /// Joins postcode and town as postcode, a space, then town. A postcode that trims to three
        /// characters gets a leading 0. Trailing spaces are added after the town when the untrimmed
        /// postcode was longer than the trimmed result plus one. strPostnr must not be null, since
        /// its Length and Trim are used.
        /// </summary>
        private static string TrimPostnrBy(string strPostnr, string strBy)
        {
            int strPostnrBlankeTilNullLength = 0;
            string strPostnrBlankeTilNull = "";
            string strKontoBlankeTilNull = "";
            int strKontoBlankeTilNullLength = 0;

            // Length before trimming; only this value drives the padding.
            int orgpostlen = strPostnr.Length;

            //Expand string
            if (strPostnr.Trim().Length == 3)
            {
                // For example, " 123" trims to 123 and becomes 0123.
                strPostnrBlankeTilNull = "0" + strPostnr.Trim();
            }
            else
            {
                strPostnrBlankeTilNull = strPostnr.Trim();

            }
            // For example, "  4567  " has length 8 and trims to 4567 of length 4, so the padding
            // is 8 - 4 - 1 = 3 spaces.
            strPostnrBlankeTilNullLength = strPostnrBlankeTilNull.Length;
            // How many characters to pad
            strKontoBlankeTilNullLength = orgpostlen - strPostnrBlankeTilNullLength - 1;

            // Zero or negative padding returns the plain join, as for an already trimmed
            // four-digit postcode, where 4 - 4 - 1 = -1.
            if (strKontoBlankeTilNullLength > 0)
            {
                // strKontoBlankeTilNull is always empty here, so PadRight yields exactly that many
                // spaces. The earlier example gives 4567, a space, the town and three spaces.
                return strPostnrBlankeTilNull + " " + strBy + strKontoBlankeTilNull.PadRight(strKontoBlankeTilNullLength);
            }
            else
            {
                return strPostnrBlankeTilNull + " " + strBy;
            }

        }
        /// <summary>
        /// Returns the first p_2 characters of p, or the whole of p when it is shorter. For
        /// example, a 30-character name with p_2 of 24 keeps 24 characters, and a 10-character name
        /// stays 10. A null p throws.
        /// </summary>
        static string Left(string p, int p_2)
        {
            if (p.Length < p_2)
            {
                return p.Substring(0, p.Length);
            }
            else
            {
                // shorten
                return p.Substring(0, p_2);
            }

        }

        /// <summary>
        /// Reorders an eight-character yyyyMMdd string into ddMMyyyy by taking characters 6 to 7, 4
        /// to 5 and 0 to 3. For example, 12345678 becomes 78561234. Input shorter than eight
        /// characters throws ArgumentOutOfRangeException, and anything after the eighth character
        /// is dropped.
        /// </summary>
        private static string FormatDate(string strDate)
        {
            return strDate.Substring(6, 2) + strDate.Substring(4, 2) + strDate.Substring(0, 4);
        }
    }
}
