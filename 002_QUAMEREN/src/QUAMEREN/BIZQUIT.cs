/*
 * Builds a Bizquit credit-transfer batch from an in-house XML payment document and returns it as
 * JSON. The class is exported through MEF as an IJsonConverter tagged with channel BIZQUIT, so a
 * host can pick it by that metadata. ConvertPayment reads every Betaling element and copies its
 * amount, recipient name, IBAN and technical reference into a line. It then hands the whole batch
 * to CustomJsonSerializer.
 */
using System;
using System.Globalization;
using System.ComponentModel.Composition;
using QUAMEREN.Common;
using System.Xml;
using QUAMEREN.Models;

namespace QUAMEREN
{
    [Export(typeof(IJsonConverter))]
    [ExportMetadata("Channel", "BIZQUIT")]
    [ExportMetadata("Description", "Bizquit PSD2")]
    [ExportMetadata("Bank", "")]
    public class BIZQUIT : IJsonConverter
    {
        /// <summary>
        /// convert XML file into JSON format
        /// </summary>
        public string ConvertPayment(string channel, XmlDocument inhouse)
        {
            try
            {
                BizquitPayments bizquitPayments = new BizquitPayments();
                XmlNodeList paymentList = inhouse.SelectNodes(".//Betaling");
                // With no Betaling elements, the batch is serialized with Date and Type left unset
                // and no lines.
                if (paymentList != null && paymentList.Count > 0)
                {
                    // The batch date comes from the first payment only; the dates of later
                    // payments are not read.
                    bizquitPayments.Date = CommonTools.FormatDate(paymentList[0].SelectSingleNode(".//Betalingsdato").InnerText);
                    bizquitPayments.Type = "credit_transfer";

                    foreach (XmlNode node in paymentList)
                    {
                        BizquitPayment bizquitPayment = new BizquitPayment();
                        // The text returned by GetAmount is parsed with the invariant culture, so
                        // it must use a period as decimal separator, as in 150.25.
                        bizquitPayment.Amount = Convert.ToDecimal(CommonTools.GetAmount(node["Belob"].InnerText), CultureInfo.InvariantCulture);
                        bizquitPayment.Name = node["Modtagernavn"].InnerText;
                        bizquitPayment.IBAN = node["ModtagerbankIBAN"].InnerText;
                        bizquitPayment.EndToEndId = node["TekniskReference"].InnerText;
                        XmlNodeList adviceList = node.SelectNodes(".//Advisering/Tekst");
                        if (adviceList != null && adviceList.Count > 0)
                        {
                            string description = string.Empty;
                            foreach (XmlNode subNode in adviceList)
                            {
                                // Each advice text is followed by one space, so the texts A and B
                                // give "A B " with a trailing space.
                                description += subNode.InnerText + " ";
                            }
                            bizquitPayment.Description = description;
                        }
                        else
                        {
                            // The recipient reference is used only when there is no advice text,
                            // and only if it is non-empty; otherwise Description stays unset.
                            XmlNode modtagerRef = node.SelectSingleNode(".//Modtagerreference");
                            if (modtagerRef != null && !string.IsNullOrEmpty(modtagerRef.InnerText))
                            {
                                bizquitPayment.Description = modtagerRef.InnerText;
                            }
                        }
                        bizquitPayments.Lines.Add(bizquitPayment);
                    }
                }
                return CustomJsonSerializer.Serialize(bizquitPayments);
            }
            catch (Exception)
            {
                throw;
            }

        }
    }
}
