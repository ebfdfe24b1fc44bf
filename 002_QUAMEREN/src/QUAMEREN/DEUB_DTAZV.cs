using System;
using System.Xml;
using System.ComponentModel.Composition;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;

namespace QUAMEREN
{
    /// <summary>
    /// This is the formatter for Deutsche Bank DTAZV
    /// </summary>
    [Export(typeof(IConverter))]
    [ExportMetadata("Channel", "DEUB-DTAZV")]
    [ExportMetadata("Description", "Deutsche Bank DTAZV")]
    [ExportMetadata("Bank", "")]
    public class DEUB_DTAZV : IConverter
    {
        /// <summary>
        /// Only ConvertPayment is implemented for this channel; the other interface members always
        /// throw.
        /// </summary>
        public bool ConvertAccountStatement(string accountStatement, ref XmlDocument resultXml)
        {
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
            throw new NotSupportedException();
        }

        public bool GetPaymentMethods(ref XmlDocument resultXml)
        {
            throw new NotSupportedException();
        }

        public bool ConvertPayment(XmlDocument paymentXml, ref XmlDocument resultXml, string usedChannel)
        {
            try
            {
                XmlNodeList _objNList;
                StringBuilder strBetaling = new StringBuilder();
                string _strValue = "";
                XmlNodeList eleGrpHdr = paymentXml.GetElementsByTagName("GrpHdr");
                // Without a GrpHdr element or any Betaling element no file is produced and false
                // is returned.
                if (eleGrpHdr == null || eleGrpHdr.Count == 0 || eleGrpHdr[0] == null)
                    return false;

                XmlNode grpHdr = eleGrpHdr[0];
                _objNList = paymentXml.GetElementsByTagName("Betaling");
                if (_objNList == null || _objNList.Count == 0)
                    return false;

                // The start record takes the sender bank code from the first payment only, so all
                // payments in one file are assumed to share that sender bank.
                CreateStartRecord(ref _strValue, grpHdr, _objNList[0]);
                foreach (XmlNode node in _objNList)
                {
                    CreatePaymentRecord(ref _strValue, node);
                }
                // The record count written to the end record is the number of Betaling elements,
                // one T record each.
                CreateEndRecord(ref _strValue, grpHdr, _objNList.Count);

                strBetaling.AppendLine(_strValue);

                // The declaration node is created but never appended, and LoadXml then replaces
                // the document contents anyway.
                resultXml.CreateXmlDeclaration("1.0", "UTF-8", "");
                resultXml.LoadXml("<result></result>");
                XmlElement rootNode = resultXml.DocumentElement;

                XmlNode objNode;
                XmlNode cDataNode;

                objNode = resultXml.CreateNode(XmlNodeType.Element, "payments", "");
                cDataNode = resultXml.CreateNode(XmlNodeType.CDATA, "", "");
                objNode.AppendChild(cDataNode);
                // The fixed-width file is placed in a CDATA section so its spaces and line breaks
                // survive unchanged in the result XML.
                cDataNode.InnerText = strBetaling.ToString();
                rootNode.AppendChild(objNode);

                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }
        private void CreateStartRecord(ref string strBetaling, XmlNode grpHdr, XmlNode first)
        {
            string date = DateTime.Now.ToString("yyMMdd");
            string filler = "";
            // The start record is fixed at 256 characters. PadLeft and PadRight only pad and never
            // truncate, so longer input values shift every later field.
            strBetaling += "0256Q" //General part of file - Starts at (0001)
                            + GetNodeText(first, "Afsenderbankregnr").PadLeft(8) // Sender's institution code - Starts at (00006)
                            + GetNodeText(grpHdr, "BankIdentifikation").PadLeft(10) // Receiver's Institution code - Starts at (00014)
                            + GetNodeText(grpHdr, "InitgPtyNm").PadRight(70) //Name of account owner's firm - Starts at (00024)
                            + GetNodeText(grpHdr, "FirmaAdresse").PadRight(35) //Firm's address - Starts at (00094)
                            + GetNodeText(grpHdr, "FirmaBy").PadRight(35) //Firm's city - Starts at (00129)
                            + date //Date of processing(YYMMDD) - Starts at (00164)
                            + "01" //Running number - Starts at (00170)
                            + date // Date of transmission - Starts at (00172)
                            + "N" //File identifier - Starts at (00178)
                            + "0".PadLeft(10, '0') //Time marker - Starts at (00179)
                            + filler.PadLeft(68)
                            + Environment.NewLine;
        }

        private void CreateEndRecord(ref string strBetaling, XmlNode grpHdr, int transactions)
        {
            string filler = "";
            // The control total is the integer part of CtrlSum with no decimals, e.g. "1234.56"
            // becomes "000000000001234".
            strBetaling += "0256Z" //General part of file - Starts at (0001)
                            + GetAmountWithoutDecimals(GetNodeText(grpHdr, "CtrlSum")).PadLeft(15, '0') //Control total - Starts at (00006)
                            + transactions.ToString().PadLeft(15, '0') //Count of data records - Starts at (00021)
                            + filler.PadLeft(221); //Filler - Starts at (00036)
        }

        private void CreatePaymentRecord(ref string strBetaling, XmlNode node)
        {
            string filler = "";
            strBetaling += "0768" //Datasatz-Länge
                            + "T"; //Data Category - Starts at (0001)
            strBetaling += GetNodeText(node, "Afsenderbankregnr").PadLeft(8); //Bank Sort Code - Starts at (00005)
            strBetaling += GetNodeText(node, "Valutakode").PadLeft(3); // Currency Code - Starts at (00021)
            strBetaling += GetNodeText(node, "Afsenderbankkontonr").PadLeft(10); // Sender's account number - Starts at (00024)
            // Drops the first two characters of the date, e.g. "20240131" becomes "240131"; a
            // value shorter than two characters throws.
            strBetaling += GetNodeText(node, "Betalingsdato").Substring(2).PadLeft(6); //Payment Date - Starts at (00034)
            strBetaling += "00000000   0000000000"; // SEPA Abum ID - Starts at (00040)
            strBetaling += GetNodeText(node, "Modtagerbankswift").PadRight(11); //Bank Identifier Code - Starts at (00066)
            strBetaling += GetNodeText(node, "Modtagerbanklandekode").PadLeft(3); //Country Code - Starts at (00077)
            strBetaling += filler.PadRight(140); //Filler - Starts at (00080)
            strBetaling += GetNodeText(node, "Modtagerlandekode").PadLeft(3); //Country Code - Starts at (00220)
            strBetaling += GetNodeText(node, "Modtagernavn").PadLeft(70); //Name of payee - Starts at (00223)
            strBetaling += GetNodeText(node, "Modtageradresse").PadLeft(35); //Street - Starts at (00293)
            strBetaling += GetNodeText(node, "Modtagerby").PadLeft(35); //City - Starts at (00328)
            strBetaling += filler.PadLeft(70); //Filler - Starts at (00363)
            if(!string.IsNullOrEmpty(GetNodeText(node, "ModtagerbankIBAN")))
            strBetaling += ("/" + GetNodeText(node, "ModtagerbankIBAN")).PadRight(35); //Account Number/payee - Starts at (00433)
            else
                strBetaling += ("/" + GetNodeText(node, "Modtagerbankkontonr")).PadRight(35);
            strBetaling += GetNodeText(node, "Valutakode").PadLeft(3); //Currency Code - Starts at (00479)
            // Separators are removed and a "0" is appended to fill the field. "1.234,50" becomes
            // "123450", which is then padded to 16 digits with the extra "0" after it.
            strBetaling += GetNodeText(node, "Belob").Replace(",", "").Replace(".", "").PadLeft(16, '0') + "0"; //Payment Amount - Starts at (00482)
            XmlNodeList eleTekst = node.SelectNodes("Tekst"); //Both Purpose of payment and customer note start at (00499)
            if (eleTekst != null && eleTekst.Count > 0) //So we need to read the whole lines and then apply padding to the entire line
            {
                string finalText = string.Empty;
                // At most four Tekst lines of 35 characters are used, filling the 140-character
                // field; lines beyond the fourth are ignored.
                for (int i = 0; i < 4; i++)
                {
                    XmlNode node2 = eleTekst[i];
                    if(node2 != null)
                    finalText += (node2.InnerText.Length > 35 ? node2.InnerText.Substring(0, 35) : node2.InnerText).PadLeft(35);
                }
                // Each line is right-aligned within its own 35 characters before the joined text
                // is padded to 140.
                strBetaling += finalText.PadLeft(140);
            }
            else
                strBetaling += filler.PadRight(140); //Purpose of payment - Starts at (00499)

            strBetaling += "00000000".PadRight(33); //Filler - Starts at (00639)
            strBetaling += GetNodeText(node, "Omkostningskode1").PadLeft(2); // Cost identifier - Starts at (00672)
            strBetaling += GetNodeText(node, "Kanal").PadLeft(2); //Starts at (00674)
            strBetaling += GetNodeText(node, "Afsenderreference").PadLeft(27); //Reference number (our customer's reference) - Starts at (00676)
            strBetaling += filler.PadLeft(35) //Filler -  Starts at (00738)
            + "0" //Exchange Rate Determination - Starts at (00788)
            + filler.PadLeft(51); //Filler - Starts at (00789)
            strBetaling += "00" //Reserved - Starts at (00840)
            + Environment.NewLine;
        }

        /// <summary>
        /// Simple method to see if node exists
        /// </summary>
        private string GetNodeText(XmlNode node, string text)
        {
            // A missing element yields an empty string, so its field is filled only with padding.
            if (node.SelectSingleNode(text) == null)
                return string.Empty;

            return node.SelectSingleNode(text).InnerText;
        }

        /// <summary>
        /// Extract decimal separator and remove all numbers following it in the string
        /// </summary>
        private string GetAmountWithoutDecimals(string input)
        {
            // The last non-digit character is taken as the decimal separator and everything from
            // it onward is dropped, e.g. "1.234,56" becomes "1.234", then "1234".
            string onlyLetters = Regex.Replace(input, @"[\d]", "");

            char separator1 = onlyLetters.FirstOrDefault();
            char separator2 = onlyLetters.LastOrDefault();

            // When the input has no non-digit characters, the default character is not found, so
            // the whole string is kept.
            int separatorIndex = input.IndexOf(separator2);
            if (separatorIndex >= 0)
                input = input.Substring(0, separatorIndex);

            return input.Replace(".", "").Replace(",", "");
        }
    }
}
