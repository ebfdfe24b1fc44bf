/*
 * Exposes the SDC01 channel converter through MEF. ConvertPayment takes every Betaling element
 * under the root, dispatches each on its Betalingsmetode to a Utility method that fills either a
 * domestic or a foreign result string, and appends each non-empty string as one line to a shared
 * buffer; an unknown code aborts the whole batch. Each element also adds a transaction-log row,
 * and all rows are written in one database call after the loop. ConvertAccountStatement feeds the
 * file's lines in order to Utility.CreateXMLAccStatement, payment forms go to
 * NETS.ConvertStandardFormat, and currency lists are refused.
 */
using System;
using System.Text;
using System.Xml;
using System.ComponentModel.Composition;
using QUAMEREN;

namespace SDC01
{
    /// <summary>
    /// Only IConverter is exported, so this class offers no status file conversion.
    /// </summary>
    [Export(typeof(IConverter))]

    [ExportMetadata("Channel", "SDC01")]
    [ExportMetadata("Description", "Sparekassernes Data Central")]
    [ExportMetadata("Bank", "")]
    public class SDCConverter : IConverter
    {
        /// <summary>
        /// Members are explicit interface implementations and can only be called through an
        /// IConverter reference.
        /// </summary>
        bool IConverter.GetPaymentMethods(ref XmlDocument resultXml)
        {
            resultXml.LoadXml("<result></result>");

            XmlNode nodeMethod = resultXml.CreateNode(XmlNodeType.Element, "methods", "");
            // A single entry, method 3, is reported, although ConvertPayment accepts many more
            // codes.
            nodeMethod.InnerXml = "<paymentmethod>1110100</paymentmethod><branchcode>SDC01</branchcode>" +
                "<maxadvis></maxadvis><method>3</method><channel></channel><channel2></channel2>" +
                "<description>Konto til Konto med kort advis</description>";
            resultXml.DocumentElement.AppendChild(nodeMethod);
            return true;
        }

        bool IConverter.ConvertAccountStatement(string accountStatement, ref XmlDocument resultXml)
        {
            string[] fileLines = null;
            int cnt = 0;
            XmlNode currentBatch = null;

            // ReadFileLine fills fileLines and returns the line count that bounds the loop below.
            cnt = CommonTools.ReadFileLine(accountStatement, ref fileLines);

            // Only the first two characters of the first line are checked and they must be 02; a
            // first line shorter than two characters makes Substring throw.
            if (fileLines[0].Substring(0, 2) != "02")
                throw new Exception("The file format is incorrect according to the channel");

            // The result is reset with a Bank element before any line is converted.
            resultXml.LoadXml("<result><Bank>SDC</Bank></result>");
            for (int i = 0; i < cnt; i++)
            {
                // currentBatch is passed by reference, so state left by one line is visible when
                // the next is converted; lines must be handled in file order.
                Utility.CreateXMLAccStatement(fileLines[i], ref resultXml, ref currentBatch);
            }
            return true;
        }

        bool IConverter.ConvertCurrencyList(string exchangeRates, ref XmlDocument resultXml)
        {
            // A plain Exception is thrown, so callers catching only NotSupportedException will not
            // catch it.
            throw new Exception("Convertion of currency list is not supported");
        }

        bool IConverter.ConvertPaymentForm(string paymentForm, ref XmlDocument resultXml)
        {
            // A new NETS instance serves each call; the ref argument is this method's local copy,
            // so the caller's string is not affected.
            NETS nets = new NETS();

            return nets.ConvertStandardFormat(ref paymentForm, ref resultXml);
        }

        bool IConverter.ConvertPayment(XmlDocument paymentXml, ref XmlDocument resultXml, string usedChannel)
        {
            // Only direct Betaling children of the root are converted.
            XmlNodeList txPaymentXml = paymentXml.DocumentElement.SelectNodes("Betaling");
            XmlNode node;
            string paymentType;
            int count;
            int countPmtDom;
            int countPmtFor;
            string sValues = "";
            string timestampAPI = "";
            string timestampDB = "";
            int othersCount = 0;
            string transId = QUAMEREN.LoggingCommenTools.ReturnMessageId(paymentXml);
            StringBuilder sAllPmt = new StringBuilder();

            // With no Betaling elements the try block and database step are skipped, yet an empty
            // payments element is still returned.
            if (txPaymentXml.Count > 0)
            {
                try
                {
                    // timestampAPI is taken once before the loop, so every log row from this call
                    // shares it, while timestampDB is taken per element.
                    timestampAPI = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    count = 0;
                    countPmtDom = 0;
                    countPmtFor = 0;
                    foreach (XmlNode pmtXml in txPaymentXml)
                    {
                        string resultDom = "";
                        string resultFor = "";
                        // If Betalingsmetode is missing, SelectSingleNode returns null and
                        // InnerText throws into the catch block.
                        paymentType = pmtXml.SelectSingleNode("Betalingsmetode").InnerText;
                        // The loop variable is copied because the Utility methods take the node by
                        // ref, which a foreach variable cannot be passed as.
                        node = pmtXml;

                        // Each code picks a writer that fills either resultDom or resultFor; for
                        // example K107 goes to CreateDomesticEuroTransfer and fills resultDom,
                        // while K084 fills resultFor.
                        switch (paymentType)
                        {
                            case "3":
                                Utility.CreateDomesticAccountTransferShort(ref resultDom, ref node);
                                break;

                            case "6":
                                Utility.CreateDomesticAccountTransferLongLet(ref resultDom, ref node);
                                break;

                            case "K061":
                                Utility.CreateDomesticAccountTransferLongAcc(ref resultDom, ref node);
                                break;

                            // These three codes share one euro writer.
                            case "K106":
                            case "K107":
                            case "K108":
                                Utility.CreateDomesticEuroTransfer(ref resultDom, ref node);
                                break;

                            case "K006":
                                Utility.CreateDomesticPaymentform(ref resultDom, ref node);
                                break;

                            case "K020":
                                Utility.CreateDomesticPaymentform71(ref resultDom, ref node);
                                break;

                            case "K073":
                                Utility.CreateDomesticPaymentform73(ref resultDom, ref node);
                                break;

                            case "K075":
                                Utility.CreateDomesticPaymentform75(ref resultDom, ref node);
                                break;

                            case "9":
                                Utility.CreateDomesticErhvervsserviceTransfer(ref resultDom, ref node);
                                break;

                            case "K014":
                                Utility.CreateDomesticGiroAccountTransfer(ref resultDom, ref node);
                                break;

                            case "K017":
                                Utility.CreateDomesticAccountGiroTransfer(ref resultDom, ref node);
                                break;

                            case "5":
                                Utility.CreateDomesticCheckTransfer(ref resultDom, ref node);
                                break;

                            case "K037":
                                Utility.CreateForeignTranfer(ref resultFor, ref node);
                                break;

                            case "K084":
                                Utility.CreateForeignAccountTranfer(ref resultFor, ref node);
                                break;

                            case "K088":
                                Utility.CreateForeignCheckTranfer(ref resultFor, ref node);
                                break;

                            case "K086":
                                Utility.CreateTransferForeignAccount(ref resultFor, ref node);
                                break;

                            default:
                                // One unsupported code ends the whole call through the catch, so
                                // rows for earlier elements are not written either.
                                throw new Exception(string.Format("QUAMEREN error Message: {0} is not supported", paymentType));
                        }

                        count += 1;
                        // Empty results are skipped, so a writer that produced nothing adds no
                        // blank line; AppendLine puts each payment on its own line.
                        if (resultDom != "")
                        {
                            countPmtDom += 1;
                            sAllPmt.AppendLine(resultDom);
                        }
                        if (resultFor != "")
                        {
                            countPmtFor += 1;
                            sAllPmt.AppendLine(resultFor);
                        }

                        timestampDB = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        // The returned string replaces sValues, so it accumulates one entry per
                        // element.
                        sValues = QUAMEREN.DBConnection.GenerateColumnValuesForTransactionLog(sValues, transId, QUAMEREN.EnumTransactionType.Main(QUAMEREN.TransactionType.CommaSeparated), usedChannel, timestampAPI, timestampDB, pmtXml);
                        // othersCount counts fully handled elements and is what the exception
                        // handler receives.
                        othersCount += 1;
                    }
                    // All log rows reach the database in one call, only after every element
                    // converted.
                    QUAMEREN.DBConnection.ExecuteTransactionFromString(sValues);
                }
                catch (Exception e)
                {
                    // The handler receives the full Betaling list and the handled count before the
                    // exception is rethrown.
                    QUAMEREN.CustomExceptionHandler.ExceptionHandlerCommaSeparated(usedChannel, e, txPaymentXml, othersCount);
                    throw e;
                }
            }

            resultXml.CreateXmlDeclaration("1.0", "UTF-8", "");
            // resultXml is rebuilt only after success, so a failed call leaves the caller's
            // document untouched.
            resultXml.LoadXml("<result></result>");
            XmlElement root = resultXml.DocumentElement;
            XmlNode node1 = resultXml.CreateNode(XmlNodeType.Element, "payments", "");
            // The joined payment lines are wrapped in CDATA so their characters are not escaped as
            // XML.
            XmlNode nodeAll = resultXml.CreateNode(XmlNodeType.CDATA, "", "");

            node1.AppendChild(nodeAll);
            nodeAll.InnerText = sAllPmt.ToString();
            root.AppendChild(node1);
            
            return true;
        }

        bool IConverter.Version(ref XmlDocument resultXml)
        {
            // Returns a fixed version string naming this converter and its channel.
            resultXml.LoadXml("<result><version>Dalrodex SDC Converter 1.00.00 (SDC01)</version></result>");

            return true;
        }
    }
}
