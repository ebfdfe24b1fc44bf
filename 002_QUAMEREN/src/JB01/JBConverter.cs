/*
 * Implements a bank channel converter that a host finds through MEF and calls through
 * QUAMEREN.IConverter. Each method fills the caller's XmlDocument and returns true. Payment
 * conversion walks every Betaling element and turns each one into one export line, picking a
 * Utility builder by its Betalingsmetode code. It logs every payment into one batched
 * transaction-log statement that runs after the loop, then wraps the joined lines and eight layout
 * definitions in CDATA sections. Account statements and currency lists are read line by line and
 * handed to Utility parsers. Payment forms are passed on to the shared NETS converter.
 */
using System.ComponentModel.Composition;

namespace JB01
{
    /// <summary>
    /// The Export and metadata attributes let a MEF container offer this class as an IConverter and
    /// select it by the Channel value JB01. Description and Bank travel along as further metadata
    /// for the importing side.
    /// </summary>
    [Export(typeof(QUAMEREN.IConverter))]
    [ExportMetadata("Channel", "JB01")]
    [ExportMetadata("Description", "Jyske NetBank Erhverv")]
    [ExportMetadata("Bank", "")]
    public class JBConverter : QUAMEREN.IConverter
    {
        /// <summary>
        /// Replaces whatever resultXml held with a result root holding one methods element, so
        /// callers always get the same single payment method. Its method code 008 is the code that
        /// ConvertPayment routes to CreateBankDanmarkTransfer.
        /// </summary>
        bool QUAMEREN.IConverter.GetPaymentMethods(ref System.Xml.XmlDocument resultXml)
        {
            resultXml.LoadXml("<result></result>");
            System.Xml.XmlNode NewPaymentMethod = resultXml.CreateNode(System.Xml.XmlNodeType.Element, "methods", "");
            NewPaymentMethod.InnerXml = "<paymentmethod>1110200</paymentmethod><branchcode>JB01</branchcode><maxadvis>41</maxadvis>" +
                "<method>008</method><channel>A</channel><channel2></channel2><description>Bank Danmark</description>";
            resultXml.DocumentElement.AppendChild(NewPaymentMethod);
            return true;
        }

        /// <summary>
        /// Reads the statement into lines and checks the header. It then lets
        /// Utility.CreateXmlAccStatementTag build the XML from all lines and the line count
        /// returned by ReadFileLine.
        /// </summary>
        bool QUAMEREN.IConverter.ConvertAccountStatement(string accountStatement, ref System.Xml.XmlDocument resultXml)
        {
            int linecount;
            string[] fileContent = null;

            linecount = QUAMEREN.CommonTools.ReadFileLine(accountStatement, ref fileContent);

            // The first line must hold "00" at zero-based index 9 and 10, otherwise the file is
            // rejected before any XML is written. A first line under 11 characters makes Substring
            // throw ArgumentOutOfRangeException instead.
            if (fileContent[0].Substring(9, 2) != "00")
            {
                throw new System.Exception("The file format is incorrect according to the channel");
            }
            Utility.CreateXmlAccStatementTag(fileContent, ref resultXml, linecount);

            return true;
        }

        bool QUAMEREN.IConverter.ConvertCurrencyList(string exchangeRates, ref System.Xml.XmlDocument resultXml)
        {
            int linecount;
            string[] fileContent = null;

            linecount = QUAMEREN.CommonTools.ReadFileLine(exchangeRates, ref fileContent);
            resultXml.CreateXmlDeclaration("1.0", "UTF-8", "");
            // LoadXml replaces the whole document with an empty result root, which the per-line
            // calls below append to.
            resultXml.LoadXml("<result></result>");

            string pn;
            // The array is created once and reused for every line, so slots set here before the
            // loop apply to all lines. ParseFixed writes the line's fields into it, and its
            // returned field count goes with the array to CreateXMLCurrList.
            string[] pSplit = new string[11];
            // The file gives no buying or selling rate (slots 8 and 9): they stay empty.
            pSplit[8] = pSplit[9] = "";
            for (int i = 1; i < linecount - 1; i++)
            {
                pn = fileContent[i];
                int fields = Utility.ParseFixed(pn, ref pSplit);
                Utility.CreateXMLCurrList(fields, pSplit, ref resultXml);
            }
            return true;
        }

        /// <summary>
        /// Payment forms are not converted here. The text goes by reference to a new QUAMEREN.NETS
        /// instance, and its result is returned as is.
        /// </summary>
        bool QUAMEREN.IConverter.ConvertPaymentForm(string paymentForm, ref System.Xml.XmlDocument resultXml)
        {
            QUAMEREN.NETS myConv = new QUAMEREN.NETS();
            return myConv.ConvertStandardFormat(ref paymentForm, ref resultXml);
        }

        /// <summary>
        /// When the root has no Betaling children, resultXml is left untouched and true is
        /// returned. Otherwise resultXml is replaced by the built result.
        /// </summary>
        bool QUAMEREN.IConverter.ConvertPayment(System.Xml.XmlDocument paymentXml, ref System.Xml.XmlDocument resultXml, string usedChannel)
        {
            System.Xml.XmlNodeList PaymentNodes;
            string pExportLine, m;
            int i, a;

            string batchSQL = "";
            string startDT = "";
            string endDT = "";
            int counter = 0;            

            // The message id comes from the incoming payment document and is written into every
            // transaction-log row of this batch.
            string messageId = QUAMEREN.LoggingCommenTools.ReturnMessageId(paymentXml);

            System.Text.StringBuilder FinalSB = new System.Text.StringBuilder();

            // SelectNodes("Betaling") takes only direct children of the root element, not deeper
            // descendants.
            PaymentNodes = paymentXml.DocumentElement.SelectNodes("Betaling");
            if (PaymentNodes.Count > 0)
            {
                try
                {

                i = 0;
                a = -1;
                foreach (System.Xml.XmlNode TempNode in PaymentNodes)
                {
                    // startDT and endDT bracket the work on one payment at millisecond precision
                    // and go into that payment's log row.
                    startDT = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                    pExportLine = "";
                    // SelectSingleNode returns null when a Betaling has no Betalingsmetode, so
                    // InnerText then throws NullReferenceException. The catch below handles that
                    // like any other failure.
                    m = TempNode.SelectSingleNode("Betalingsmetode").InnerText;
                    switch (m)
                    {
                        case "001":
                                Utility.CreateBankUdlandTransfer(ref pExportLine, TempNode
                                    );


                            break;

                        case "005":
                                Utility.CreatePBSTransfer(ref pExportLine, TempNode
                                    );
                            break;

                        case "006":
                                Utility.CreateGiroTransfer(ref pExportLine, TempNode
                                    );
                            break;

                        case "008":
                                Utility.CreateBankDanmarkTransfer(ref pExportLine, TempNode
                                    ); //BankDanmark Object
                            break;

                            case "009":
                                Utility.CreateIndbetalingskortTransfer(ref pExportLine, TempNode
                                    );
                                break;

                            case "010":
                                Utility.CreateUdlandskKontoTransfer(ref pExportLine, TempNode
                                    );
                                break;

                            case "019":
                                Utility.CreateCheckTransfer(ref pExportLine, TempNode
                                    );
                                break;

                            // An unknown code throws inside the try, so the batch is never
                            // executed and no result is built. For example, a third payment with
                            // code 002 reaches the handler with counter 2.
                            default:
                            throw new System.Exception(
                                    string.Format("QUAMEREN error Message: {0} is not supported", 
                                    m));

                    }
                    a += 1;
                    i = i + 1;


                    // AppendLine adds the line plus a newline, so the payments section holds one
                    // line per Betaling in document order.
                    FinalSB.AppendLine(pExportLine);


                        endDT = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        // Each call takes the batch text built so far and returns it extended with
                        // this payment's row. The database is therefore touched only once, after
                        // the last payment. counter records how many payments were fully
                        // processed, for the handler.
                        batchSQL = QUAMEREN.DBConnection.GenerateColumnValuesForTransactionLog(batchSQL, messageId, QUAMEREN.EnumTransactionType.Main(QUAMEREN.TransactionType.CommaSeparated), usedChannel, startDT, endDT, TempNode);
                        counter += 1;
                    }

                    // Runs only after every payment has been converted. If it fails, the catch
                    // receives that exception too, with counter equal to the number of payments.
                    QUAMEREN.DBConnection.ExecuteTransactionFromString(batchSQL);

                }
                catch (System.Exception ex)
                {
                    // The handler gets the channel, the exception, the full node list and the
                    // processed count, and then the exception is thrown again. The result document
                    // below is therefore built only when every payment converted and the log batch
                    // ran.
                    QUAMEREN.CustomExceptionHandler.ExceptionHandlerCommaSeparated(usedChannel, ex, PaymentNodes, counter);
                    throw ex;
                }


                // Result layout is a result root holding payments, then common, bankudland, pbs,
                // giro, bankdanmark, indbetalingskort, udlandskkonto and check, each an element
                // wrapping one CDATA section.
                resultXml.LoadXml("<result></result>");
                System.Xml.XmlElement ResPayment = resultXml.DocumentElement;

                System.Xml.XmlNode DExportElem1;
                System.Xml.XmlNode CDataElem1;

                DExportElem1 = resultXml.CreateNode(System.Xml.XmlNodeType.Element, "payments", "");
                // CDATA keeps the fixed-width lines, their spaces and newlines as literal text
                // without XML escaping.
                CDataElem1 = resultXml.CreateNode(System.Xml.XmlNodeType.CDATA, "", "");
                DExportElem1.AppendChild(CDataElem1);
                // Setting InnerText after AppendChild works because the CDATA node is already
                // attached to the element.
                CDataElem1.InnerText = FinalSB.ToString();
                ResPayment.AppendChild(DExportElem1);

                System.Xml.XmlElement ResPayment2 = resultXml.DocumentElement;

                System.Xml.XmlNode DExportElem2;
                System.Xml.XmlNode CDataElem2;

                DExportElem2 = resultXml.CreateNode(System.Xml.XmlNodeType.Element, "common", "");
                CDataElem2 = resultXml.CreateNode(System.Xml.XmlNodeType.CDATA, "", "");
                DExportElem2.AppendChild(CDataElem2);
                CDataElem2.InnerText = Utility.CreateCommonDefinition();
                ResPayment2.AppendChild(DExportElem2);

                System.Xml.XmlElement ResPayment3 = resultXml.DocumentElement;

                System.Xml.XmlNode DExportElem3;
                System.Xml.XmlNode CDataElem3;

                DExportElem3 = resultXml.CreateNode(System.Xml.XmlNodeType.Element, "bankudland", "");
                CDataElem3 = resultXml.CreateNode(System.Xml.XmlNodeType.CDATA, "", "");
                DExportElem3.AppendChild(CDataElem3);
                CDataElem3.InnerText = Utility.CreateBankudlandDefinition();
                ResPayment3.AppendChild(DExportElem3);

                System.Xml.XmlElement ResPayment4 = resultXml.DocumentElement;

                System.Xml.XmlNode DExportElem4;
                System.Xml.XmlNode CDataElem4;

                DExportElem4 = resultXml.CreateNode(System.Xml.XmlNodeType.Element, "pbs", "");
                CDataElem4 = resultXml.CreateNode(System.Xml.XmlNodeType.CDATA, "", "");
                DExportElem4.AppendChild(CDataElem4);
                CDataElem4.InnerText = Utility.CreatePBSDefinition();
                ResPayment4.AppendChild(DExportElem4);

                System.Xml.XmlElement ResPayment5 = resultXml.DocumentElement;

                System.Xml.XmlNode DExportElem5;
                System.Xml.XmlNode CDataElem5;

                DExportElem5 = resultXml.CreateNode(System.Xml.XmlNodeType.Element, "giro", "");
                CDataElem5 = resultXml.CreateNode(System.Xml.XmlNodeType.CDATA, "", "");
                DExportElem5.AppendChild(CDataElem5);
                CDataElem5.InnerText = Utility.CreateGiroDefinition();
                ResPayment5.AppendChild(DExportElem5);

                System.Xml.XmlElement ResPayment6 = resultXml.DocumentElement;

                System.Xml.XmlNode DExportElem6;
                System.Xml.XmlNode CDataElem6;

                DExportElem6 = resultXml.CreateNode(System.Xml.XmlNodeType.Element, "bankdanmark", "");
                CDataElem6 = resultXml.CreateNode(System.Xml.XmlNodeType.CDATA, "", "");
                DExportElem6.AppendChild(CDataElem6);
                CDataElem6.InnerText = Utility.CreateBankdanmarkDefinition();
                ResPayment6.AppendChild(DExportElem6);

                    System.Xml.XmlElement ResPayment7 = resultXml.DocumentElement;

                    System.Xml.XmlNode DExportElem7;
                    System.Xml.XmlNode CDataElem7;

                    DExportElem7 = resultXml.CreateNode(System.Xml.XmlNodeType.Element, "indbetalingskort", "");
                    CDataElem7 = resultXml.CreateNode(System.Xml.XmlNodeType.CDATA, "", "");
                    DExportElem7.AppendChild(CDataElem7);
                    CDataElem7.InnerText = Utility.CreateIndbetalinskortDefinition();
                    ResPayment7.AppendChild(DExportElem7);

                    System.Xml.XmlElement ResPayment8 = resultXml.DocumentElement;

                    System.Xml.XmlNode DExportElem8;
                    System.Xml.XmlNode CDataElem8;

                    DExportElem8 = resultXml.CreateNode(System.Xml.XmlNodeType.Element, "udlandskkonto", "");
                    CDataElem8 = resultXml.CreateNode(System.Xml.XmlNodeType.CDATA, "", "");
                    DExportElem8.AppendChild(CDataElem8);
                    CDataElem8.InnerText = Utility.CreateUdlandskkontoDefinition();
                    ResPayment8.AppendChild(DExportElem8);

                    System.Xml.XmlElement ResPayment9 = resultXml.DocumentElement;

                    System.Xml.XmlNode DExportElem9;
                    System.Xml.XmlNode CDataElem9;

                    DExportElem9 = resultXml.CreateNode(System.Xml.XmlNodeType.Element, "check", "");
                    CDataElem9 = resultXml.CreateNode(System.Xml.XmlNodeType.CDATA, "", "");
                    DExportElem9.AppendChild(CDataElem9);
                    CDataElem9.InnerText = Utility.CreateCheckDefinition();
                    ResPayment9.AppendChild(DExportElem9);
                }

                return true;
        }

        /// <summary>
        /// Replaces resultXml with a fixed version string; no input is read.
        /// </summary>
        bool QUAMEREN.IConverter.Version(ref System.Xml.XmlDocument resultXml)
        {
            resultXml.LoadXml("<result><version>Dalrodex Jyske Bank Converter 1.00.00 (JB01)</version></result>");
            return true;
        }
    }
}
