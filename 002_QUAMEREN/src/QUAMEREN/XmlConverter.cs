/*
 * Composes the converter plug-ins once at construction and routes version, account-statement and
 * payment calls to the first plug-in that serves the requested channel. Each routed call returns
 * the plug-in's result, or returns false with the exception message placed in an error element of
 * the caller's result. Separately, it posts XML to a web service over a synchronous HTTP request,
 * strips namespaces through NamespaceStripper, and reports its assembly version and path.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using QUAMEREN.Common;
using MSXML;
using System.Linq;
using QUAMEREN.Models;

namespace QUAMEREN
{
    public class XmlConverter
    {
        private ComposeXmlConverter objQuamerenXmlConverter;
        /// <summary>
        /// A const is compiled into calling assemblies, while QUAMERENVersion reads the assembly's
        /// own version, so the two values can differ.
        /// </summary>
        public const string Version = "2.0.3.121";

        public XmlConverter()
        {
            objQuamerenXmlConverter = new ComposeXmlConverter();
            objQuamerenXmlConverter.Compose();
        }

        public string QUAMERENVersion()
        {
            return "Dalrodex XmlConverter " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public bool ConverterVersion(string channel, ref XmlDocument resultXml)
        {
            try
            {
                // Enumeration order decides: the first plug-in that HasChannel accepts is used,
                // even if a later one matches more exactly.
                foreach (var quamerenXmlConveter in objQuamerenXmlConverter.QUAMERENPlugins)
                {
                    if (HasChannel(quamerenXmlConveter.Metadata, channel))
                    {
                        return quamerenXmlConveter.Value.Version(ref resultXml);
                    }
                }
                // Thrown inside the try, so the catch below turns a missing channel into an error
                // document; the other routing methods do the same with their own wording.
                throw new Exception(string.Format("QUAMEREN error message: Channel " + channel + " not found."));
            }
            catch (Exception e)
            {
                // if any errors, records the errors, and return false.
                resultXml.LoadXml("<error/>");
                resultXml.DocumentElement.InnerText = e.Message;
                return false;
            }
        }

        public bool ConvertAccountStatement(string channel, XmlDocument accountStatement, ref XmlDocument resultXml)
        {
            try
            {
                foreach (var quamerenXmlConveter in objQuamerenXmlConverter.QUAMERENPlugins)
                {
                    if (HasChannel(quamerenXmlConveter.Metadata, channel))
                    {
                        return quamerenXmlConveter.Value.ConvertAccountStatement(accountStatement, ref resultXml);
                    }
                }
                throw new Exception("QUAMEREN error message: " + channel + " not found.");
            }
            catch (Exception e)
            {
                // if any errors, records the errors, and return false.
                resultXml.LoadXml("<error/>");
                resultXml.DocumentElement.InnerText = e.Message;
                return false;
            }
        }

        public bool ConvertPayment(string channel, XmlDocument paymentXml, ref XmlDocument result, bool batch = false)
        {
            try
            {
                foreach (var quamerenXmlConveter in objQuamerenXmlConverter.QUAMERENPlugins)
                {
                    if (HasChannel(quamerenXmlConveter.Metadata, channel))
                    {
                        // The requested channel is passed on as given, for example ABC-X, not the
                        // entry from the plug-in's list that matched it.
                        return quamerenXmlConveter.Value.ConvertPayment(paymentXml, ref result, channel, batch);
                    }
                }
                throw new Exception("QUAMEREN error message: " + channel + " not found or not supported.");
            }
            catch (Exception e)
            {
                // if any errors, records the errors, and return false.
                result.LoadXml("<error/>");
                result.DocumentElement.InnerText = e.Message;
                return false;
            }
        }

        /// <summary>
        /// True when the plug-in serves the channel. A plug-in may list several channels as a string
        /// array; it matches when the requested channel contains any one of them as a substring, so
        /// "ABC-X" matches "ABC".
        /// </summary>
        private static bool HasChannel(IDictionary<string, object> metadata, string channel)
        {
            if (metadata["Channel"] != null && metadata["Channel"] is string[])
                return (metadata["Channel"] as string[]).Any(channel.Contains);
            // A single Channel value must equal the channel exactly, including case. A null
            // Channel throws here, and the calling methods' catch turns that into an error
            // document.
            return metadata["Channel"].Equals(channel);
        }

        public int SendXTendWebRequest(string WebserviceURL, int Timeout, XmlDocument XMLRequestDoc, ref XmlDocument XMLResponseDoc)
        {
            // Created before the try, so a failure to create the request object reaches the caller
            // instead of returning 9999.
            var XmlHttp = new XMLHTTPRequest();

            try
            {
                //***Open POST connect sycnrospus false = sychronous (wait) 
                XmlHttp.open("POST", WebserviceURL, false);

                //***Set-up the header
                XmlHttp.setRequestHeader("Content-Type", "text/xml");
                XmlHttp.setRequestHeader("Content-encoding", "utf-8");
                XmlHttp.setRequestHeader("Max-forwards", "0");

                //***Send the data
                XmlHttp.send(XMLRequestDoc.OuterXml);

                //***Receive the response
                XMLResponseDoc.LoadXml(XmlHttp.responseText);

                // 0 signals success; every caught failure returns 9999 below.
                return 0;
            }
            catch (Exception e)
            {
                string errorMessage;
                // Error text is capped at 250 characters, so a 300-character message keeps only
                // its first 250.
                if (e.Message.Length > 250)
                {
                    errorMessage = e.Message.Substring(0, 250);
                }
                else
                {
                    errorMessage = e.Message;
                }
                // A new document is assigned through ref, so the caller's variable is switched to
                // this new document.
                XMLResponseDoc = new XmlDocument();
                // The message is set as element text so markup characters are escaped.
                XMLResponseDoc.LoadXml("<result><error></error></result>");
                XMLResponseDoc.DocumentElement.FirstChild.InnerText = errorMessage;
                return 9999;
            }
        }

        public XmlDocument RemoveNameSpaces(XmlDocument Doc)
        {
            var stripper = new NamespaceStripper();
            return stripper.StripNamespace(Doc);
        }

        public string getQuamerenDLLPath()
        {
            // GetType returns the runtime type, so a subclass from another assembly reports that
            // assembly's file path.
            return this.GetType().Assembly.Location;
        }
    }
}
