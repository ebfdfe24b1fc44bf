using System;
using System.Text;
using QUAMEREN;
using System.Xml;
using System.ComponentModel.Composition;

namespace NOTP01
{
    /// <summary>
    /// Norwegian Telepay (BETFOR) payment files. Domestic payments (TRFD) go into one TBII batch
    /// and international payments (TRFI) into one TBIU batch, each from a BETFOR00 start record to
    /// a BETFOR99 end record.
    /// </summary>
    [Export(typeof(QUAMEREN.IConverter))]
    [ExportMetadata("Channel", "NOTP01")]
    [ExportMetadata("Description", "Telepay")]
    [ExportMetadata("Bank", "")]
    public class TelepayConverter : IConverter
    {
        #region IConverter Members

        /// <summary>
        /// The channel2 value is the Telepay transfer type the ERP hands back as Kanal2: F for an
        /// invoice transfer, M for a mass transfer.
        /// </summary>
        public bool GetPaymentMethods(ref XmlDocument resultXml)
        {
            resultXml.LoadXml("<result></result>");
            foreach (string[] method in new[] { new[] { "TRFD", "3", "F", "Innenlands overføring med faktura" }, new[] { "TRFD", "", "M", "Innenlands masseoverføring" }, new[] { "TRFI", "", "", "Utenlandsbetaling" } })
            {
                XmlNode methods = resultXml.CreateNode(XmlNodeType.Element, "methods", "");
                methods.InnerXml = "<paymentmethod>1110100</paymentmethod><branchcode>NOTP01</branchcode><maxadvis>" + method[1] + "</maxadvis><method>" + method[0] +
                                   "</method><channel></channel><channel2>" + method[2] + "</channel2><description>" + method[3] + "</description>";
                resultXml.DocumentElement.AppendChild(methods);
            }
            return true;
        }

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

        /// <summary>
        /// Writes the domestic batch, then the international batch; a batch without payments is
        /// left out. The application header sequence runs through the whole file, while the
        /// control sequence starts again in each batch.
        /// </summary>
        public bool ConvertPayment(XmlDocument paymentXml, ref XmlDocument resultXml, string usedChannel)
        {
            var payments = paymentXml.GetElementsByTagName("Betaling");
            DateTime transactionDate = DateTime.Today;
            ControlSeqCounter todaySeq = new ControlSeqCounter();
            StringBuilder objStringBuilder = new StringBuilder();
            string Columnvalues = "";
            int Cnt = 0;
            DateTime startTime;
            string MessageID = LoggingCommenTools.ReturnMessageId(paymentXml);

            if (payments.Count > 0)
            {
                try
                {
                    foreach (string procedureID in new[] { "TBII", "TBIU" })
                    {
                        Payments batch = new Payments();
                        ControlSeqCounter controlSeq = new ControlSeqCounter();
                        string enterpriseNo = "";
                        Cnt = 0;
                        foreach (XmlNode objNode in payments)
                        {
                            startTime = DateTime.Now;
                            string strMeth = objNode.SelectSingleNode("Betalingsmetode").InnerText;
                            if (strMeth != "TRFD" && strMeth != "TRFI")
                            {
                                throw new Exception($"QUAMEREN error Message: {strMeth} is not supported");
                            }
                            if ((strMeth == "TRFD") == (procedureID == "TBII"))
                            {
                                // The first payment of the batch gives the enterprise number of
                                // the start and end records and the bank of the start record.
                                if (batch.GetNoOfRecords() == 0)
                                {
                                    enterpriseNo = objNode.SelectSingleNode("Bankaftalenummer").InnerText;
                                    todaySeq.Add();
                                    controlSeq.Add();
                                    batch.AppendLine(Utility.CreateStartBatchRecord(procedureID, transactionDate, todaySeq.Sequence, enterpriseNo, controlSeq.Sequence, objNode.SelectSingleNode("Afsenderbankswift").InnerText), 0, false);
                                }
                                if (strMeth == "TRFD")
                                {
                                    AddDomesticPayment(ref batch, objNode, transactionDate, ref todaySeq, ref controlSeq);
                                }
                                else
                                {
                                    AddInternationalPayment(ref batch, objNode, transactionDate, ref todaySeq, ref controlSeq);
                                }
                                Columnvalues = DBConnection.GenerateColumnValuesForTransactionLog(Columnvalues, MessageID, EnumTransactionType.Main(TransactionType.CommaSeparated), usedChannel, startTime.ToString("yyyy-MM-dd HH:mm:ss.fff"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), objNode);
                            }
                            Cnt++;
                        }

                        if (batch.GetNoOfRecords() > 0)
                        {
                            todaySeq.Add();
                            controlSeq.Add();
                            // The number of records counts the start record and this end record.
                            if (procedureID == "TBII")
                            {
                                batch.AppendLine(Utility.CreateDomesticEndBatchRecord(procedureID, transactionDate, todaySeq.Sequence, enterpriseNo, controlSeq.Sequence, batch.GetNoOfPayments(), batch.GetNoOfRecords() + 1, batch.GetTotalAmount()), 0, false);
                            }
                            else
                            {
                                batch.AppendLine(Utility.CreateInternationalEndBatchRecord(procedureID, transactionDate, todaySeq.Sequence, enterpriseNo, controlSeq.Sequence, batch.GetNoOfRecords() + 1), 0, false);
                            }
                            objStringBuilder.Append(batch.GetStringBuilder());
                        }
                    }
                    DBConnection.ExecuteTransactionFromString(Columnvalues);
                }
                catch (Exception ex)
                {
                    CustomExceptionHandler.ExceptionHandlerCommaSeparated(usedChannel, ex, payments, Cnt);
                    throw ex;
                }
            }

            resultXml.LoadXml("<result></result>");
            XmlElement objRootNode = resultXml.DocumentElement;

            XmlNode objCurrNode = resultXml.CreateNode(XmlNodeType.Element, "payments", "");
            XmlNode objCDataNode = resultXml.CreateNode(XmlNodeType.CDATA, "", "");
            objCurrNode.AppendChild(objCDataNode);
            objCDataNode.InnerText = objStringBuilder.ToString();
            objRootNode.AppendChild(objCurrNode);

            return true;
        }

        public bool Version(ref XmlDocument resultXml)
        {
            resultXml.LoadXml("<result><version>Dalrodex Telepay Converter 1.00.00 (NOTP01)</version></result>");
            return true;
        }

        #endregion

        /// <summary>
        /// A BETFOR21 transfer record, counted as the payment with its amount in øre, then a BETFOR22
        /// mass payment record when Kanal2 is M, else a BETFOR23 invoice record for the advice
        /// texts, or one for each structured advice line.
        /// </summary>
        private void AddDomesticPayment(ref Payments batch, XmlNode objNode, DateTime transactionDate, ref ControlSeqCounter todaySeq, ref ControlSeqCounter controlSeq)
        {
            double totalAmount = double.Parse(objNode.SelectSingleNode("Belob").InnerText.Replace(char.ConvertFromUtf32(44), "").Replace(char.ConvertFromUtf32(46), ""));
            batch.AppendLine(Utility.CreateDomesticTransferRecord(objNode, transactionDate, ref todaySeq, ref controlSeq, totalAmount), totalAmount, true);

            if (objNode["Kanal2"].InnerText == "M")
            {
                batch.AppendLine(Utility.CreateDomesticMassPaymentRecord(objNode, transactionDate, ref todaySeq, ref controlSeq), 0, false);
                return;
            }

            XmlNodeList invoices = objNode.SelectNodes("StruktureretAdvis/StruktAdvisLinie");
            if (invoices.Count == 0)
            {
                batch.AppendLine(Utility.CreateDomesticInvoiceRecord(objNode, null, transactionDate, ref todaySeq, ref controlSeq, 1), 0, false);
            }
            int serialNo = 1;
            foreach (XmlNode invoice in invoices)
            {
                batch.AppendLine(Utility.CreateDomesticInvoiceRecord(objNode, invoice, transactionDate, ref todaySeq, ref controlSeq, serialNo), 0, false);
                serialNo++;
            }
        }

        /// <summary>
        /// The BETFOR01 transfer, BETFOR02 bank and BETFOR03 payee records, then the BETFOR04
        /// invoice records, which the builder adds to the batch itself.
        /// </summary>
        private void AddInternationalPayment(ref Payments batch, XmlNode objNode, DateTime transactionDate, ref ControlSeqCounter todaySeq, ref ControlSeqCounter controlSeq)
        {
            batch.AppendLine(Utility.CreateInternationalTransferRecord(objNode, transactionDate, ref todaySeq, ref controlSeq), 0, false);
            batch.AppendLine(Utility.CreateInternationalBankDetails(objNode, transactionDate, ref todaySeq, ref controlSeq), 0, false);
            batch.AppendLine(Utility.CreateInternationalPayeeRecord(objNode, transactionDate, ref todaySeq, ref controlSeq), 0, false);
            Utility.CreateInternationalInvoiceRecord(ref batch, objNode, transactionDate, ref todaySeq, ref controlSeq, 1);
        }
    }
}
