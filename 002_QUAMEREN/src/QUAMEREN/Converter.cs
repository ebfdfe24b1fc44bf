/*
 * Routes requests to converter plugins chosen by a channel name. The constructor builds a
 * ComposeConverter, calls its Compose, and from then on every method reads its QUAMERENPlugins
 * list of lazily created IConverter entries, each with metadata such as Channel and Description.
 * Each per-channel method walks that list and hands the call to the first plugin whose Channel
 * metadata equals the given name, returning that plugin's result. When no plugin matches, the
 * method throws, and the shared catch turns that or any plugin exception into an <error/> document
 * holding the message and a false return. The caller's XmlDocument must be non-null, since both
 * the success path and the error path write into it.
 */
namespace QUAMEREN
{
    using System;
    using System.Xml;
    using System.Reflection;

    public class Converter
    {
        /// <summary>
        /// Assigned once in the constructor and never reassigned, so all calls on one Converter
        /// walk the same plugin entries.
        /// </summary>
        private ComposeConverter objQuamerenConverter;
        
        public Converter()
        {
            objQuamerenConverter = new ComposeConverter();
            objQuamerenConverter.Compose();
        }
        public String QUAMERENVersion()
        {
            // The fixed label is followed by the four-part version of the assembly running this
            // code, such as 1.0.0.0.
            return ("Dalrodex Converter " + Assembly.GetExecutingAssembly().GetName().Version.ToString());
        }

        /// <summary>
        /// Reads only each plugin's Metadata and never objModule.Value, so listing channels creates
        /// no plugin instance. Example: a Channel of NACHA with an empty Description adds
        /// &lt;channel&gt;NACHA&lt;description&gt;&lt;/description&gt;&lt;/channel&gt;, so the
        /// channel name is text beside the description element.
        /// </summary>
        public bool GetChannels(ref XmlDocument resultXml)
        {
            string xml = "";
            try
            {
                foreach (Lazy<IConverter, System.Collections.Generic.IDictionary<string, object>> objModule in objQuamerenConverter.QUAMERENPlugins)
                {
                    // SecurityElement.Escape turns characters such as & or < into entities, so
                    // that metadata text cannot break the XML built by string concatenation.
                    xml += "<channel>" + System.Security.SecurityElement.Escape(objModule.Metadata["Channel"]?.ToString()) + "<description>" +
                           System.Security.SecurityElement.Escape(objModule.Metadata["Description"]?.ToString()) + "</description></channel>";
                }

                // LoadXml replaces whatever the caller's document held, and text that is not
                // well-formed goes to the catch below.
                resultXml.LoadXml("<result>" + xml + "</result>");
                return true;
            }
            catch (Exception ex)
            {
                // After any failure, including an XmlException from the load above, the document
                // holds a single error element. Assigning InnerText escapes the message, so the
                // message cannot break the XML.
                resultXml.LoadXml("<error/>");
                resultXml.DocumentElement.InnerText = ex.Message;
                return false;
            }
        }

        public bool GetPaymentMethods(string channel, ref XmlDocument resultXml)
        {
            try
            {
                foreach (Lazy<IConverter, System.Collections.Generic.IDictionary<string, object>> objModule in objQuamerenConverter.QUAMERENPlugins)
                {
                    // Equals is called on the metadata object; for a string value this is an
                    // exact, case-sensitive match, so nacha does not find a plugin registered as
                    // NACHA. The loop returns on the first match, so when two plugins share a
                    // channel, the one listed first wins.
                    if (objModule.Metadata["Channel"].Equals(channel))
                    {
                        // Reading Value creates the plugin on first use, and Lazy keeps that
                        // instance, so later calls for the same channel on this Converter reach
                        // the same object and any state it holds.
                        return objModule.Value.GetPaymentMethods(ref resultXml);
                    }

                }

                // Thrown only to reach the catch below, which turns this message into the error
                // document and a false return.
                throw new Exception(string.Format("QUAMEREN error Message: Channel {0} not found.", channel));
            }
            catch(Exception ex)
            {
                resultXml.LoadXml("<error/>");
                resultXml.DocumentElement.InnerText = ex.Message;
                return false;
            }
        }

        public bool ConverterVersion(string channel, ref XmlDocument resultXml)
        {
            try
            {
                foreach (Lazy<IConverter, System.Collections.Generic.IDictionary<string, object>> objModule in objQuamerenConverter.QUAMERENPlugins)
                {
                    if (objModule.Metadata["Channel"].Equals(channel))
                    {
                        // Returns the plugin's own version document, which is separate from the
                        // assembly version given by QUAMERENVersion.
                        return objModule.Value.Version(ref resultXml);
                    }

                }
                throw new Exception(string.Format("QUAMEREN error Message: Channel {0} not found.", channel));

            }
            catch (Exception ex)
            {
                resultXml.LoadXml("<error/>");
                resultXml.DocumentElement.InnerText = ex.Message;
                return false;
            }
        }

        public bool ConvertAccountStatement(string channel, string accountStatement, ref XmlDocument resultXml)
        {
            try
            {
                foreach (Lazy<IConverter, System.Collections.Generic.IDictionary<string, object>> objModule in objQuamerenConverter.QUAMERENPlugins)
                {
                    if (objModule.Metadata["Channel"].Equals(channel))
                    {
                        // Exceptions from the plugin, such as NotSupportedException from a channel
                        // that does not handle statements, are caught below and reported as an
                        // error document instead of propagating.
                        return objModule.Value.ConvertAccountStatement(accountStatement, ref resultXml);
                    }
                }

                throw new Exception(string.Format("QUAMEREN error Message: Channel {0} not found.", channel));

            }
            catch(Exception ex)
            {
                resultXml.LoadXml("<error/>");
                resultXml.DocumentElement.InnerText = ex.Message;
                return false;
            }
        }

        public bool ConvertCurrencyList(string channel, string exchangeRates, ref XmlDocument resultXml)
        {
            try
            {
                foreach (Lazy<IConverter, System.Collections.Generic.IDictionary<string, object>> objModule in objQuamerenConverter.QUAMERENPlugins)
                {
                    if (objModule.Metadata["Channel"].Equals(channel))
                    {
                        return objModule.Value.ConvertCurrencyList(exchangeRates, ref resultXml);
                    }
                }
                throw new Exception(string.Format("QUAMEREN error Message: Channel {0} not found.", channel));

            }
            catch(Exception ex)
            {
                resultXml.LoadXml("<error/>");
                resultXml.DocumentElement.InnerText = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Unlike the other methods, failures are written to errorTxt, while xmlOut receives only
        /// the plugin's result. On failure, xmlOut keeps whatever it held before.
        /// </summary>
        public bool ConvertPaymentForm(string channel, string paymentForm, ref XmlDocument xmlOut, ref XmlDocument errorTxt)
        {
            try
            {
                foreach (Lazy<IConverter, System.Collections.Generic.IDictionary<string, object>> objModule in objQuamerenConverter.QUAMERENPlugins)
                {
                    if (objModule.Metadata["Channel"].Equals(channel))
                    {
                        return objModule.Value.ConvertPaymentForm(paymentForm, ref xmlOut);
                    }
                }
                throw new Exception(string.Format("QUAMEREN error Message: Channel {0} not found.", channel));

            }
            catch(Exception ex)
            {
                errorTxt.LoadXml("<error/>");
                errorTxt.DocumentElement.InnerText = ex.Message;
                return false;
            }
        }

        public bool ConvertPayment(string channel, XmlDocument paymentXml, ref XmlDocument result)
        {
            try
            {
                foreach (Lazy<IConverter, System.Collections.Generic.IDictionary<string, object>> objModule in objQuamerenConverter.QUAMERENPlugins)
                {
                    if (objModule.Metadata["Channel"].Equals(channel))
                    {
                        // The channel name is passed on, so the plugin can see which channel it
                        // was reached under.
                        return objModule.Value.ConvertPayment(paymentXml, ref result, channel);
                    }
                }
                throw new Exception(string.Format("QUAMEREN error Message: Channel {0} not found.", channel));

            }
            catch(Exception ex)
            {
                result.LoadXml("<error/>");
                result.DocumentElement.InnerText = ex.Message;
                return false;
            }
        }
    }
}
