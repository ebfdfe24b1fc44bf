/*
 * Exchanges signed SOAP messages with a bank's corporate file service and its certificate service,
 * offering _NET forms that use XmlDocument and _COM forms that use MSXML DOMDocument30. Each file
 * operation loads the customer certificate named by the key XML into custCer and renews it when it
 * expires within 30 days. It then builds and signs an application request, wraps it in a signed
 * WS-Security envelope, posts it, and accepts the reply only after the bank's signature verifies.
 * Failures come back as error documents rather than exceptions, and every returned document
 * carries the accumulated timing log.
 */
using MSXML2;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Prng;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;

namespace NordeaCorporateAccessCommunication
{
    /// <summary>
    /// Exposed to COM with a fixed class GUID and no generated class interface, so COM clients
    /// reach it only through the interface it implements. The fields custCer, cerKp and log live on
    /// the instance, so every call on one instance reads and changes the same certificate, key pair
    /// and log.
    /// </summary>
    [Guid("8ABEE1C2-F6F4-41C7-8784-2FF390F6F25B")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class NordeaCorporateAccessCommunicationModule : INordeaCommunication
    {
        /// <summary>
        /// Names of the command elements inside the SOAP body. CreateSOAPMessage prefixes each with
        /// cor:, so downloadFilein becomes cor:downloadFilein, and each call pairs one of them with
        /// a matching SOAPAction header.
        /// </summary>
        private const string downloadFileCommandType = "downloadFilein";
        private const string downloadFileListCommandType = "downloadFileListin";
        private const string uploadFileCommandType = "uploadFilein";
        private const string userInfoCommandType = "getUserInfoin";
        private const string getCertificateCommandType = "getCertificatein";
        /// <summary>
        /// Sent as UserAgent in every SOAP request header and as SoftwareId in every application
        /// request, including certificate requests, so changing it changes what the service sees
        /// for all operations at once.
        /// </summary>
        private const string userAgentString = "Dalrodex_Software_CorporateAccess_Communication";
        /// <summary>
        /// Provider type handed to CspParameters when SignApplicationRequest and SignSoap copy the
        /// signing key into a temporary RSA provider.
        /// </summary>
        private const int PROV_RSA_AES = 24;
        /// <summary>
        /// Customer certificate with private key that signs both the inner application requests and
        /// the SOAP envelopes. GetCustomerCertificateCer sets it from the key XML; GetCertificate,
        /// GetCertificate_COM and RenewCertificate replace it with a newly issued one. Every
        /// request builder reads it, so it must be loaded before any request is built.
        /// </summary>
        private X509Certificate2 custCer;
        private readonly Uri wsUrl;
        private readonly Uri wsCertificateUrl;
        private readonly string environmentString;
        /// <summary>
        /// Timing entries, each ending with the SPLITME marker that AppendLog_NET and AppendLog_COM
        /// split on. It is only appended to, so a long-lived instance returns an ever-growing list
        /// of entries.
        /// </summary>
        private StringBuilder log;
        /// <summary>
        /// RSA key pair from the latest PKCS#10 request built by GetPKCS10Request. Its private key
        /// is later joined with the certificate the service returns, so it must come from the same
        /// request whose response is being handled.
        /// </summary>
        private AsymmetricCipherKeyPair cerKp;
        /// <summary>
        /// Chooses where the certificate lives. True keeps it as base64 PFX chunks inside the key
        /// XML. False keeps only its serial number there and the certificate itself in the
        /// CurrentUser personal store.
        /// </summary>
        private readonly bool isThreeSixtyFive;
        /// <summary>
        /// Milliseconds, as HttpWebRequest.Timeout expects. It applies to every request this class
        /// sends, including the certificate service calls.
        /// </summary>
        private readonly int timeOut = 100000; // default timeout 100 seconds

        /// <summary>
        /// Production endpoints, store-based certificates and the default timeout.
        /// </summary>
        public NordeaCorporateAccessCommunicationModule()
        {
            wsUrl = new Uri("https://ws.ebridge.prod.nordea.com/ws/CorporateFileService");
            wsCertificateUrl = new Uri("https://filetransfer.nordea.com/services/CertificateService");
            environmentString = "PRODUCTION";
            log = new StringBuilder();
            isThreeSixtyFive = false;
        }

        /// <summary>
        /// extendedTimeOut is in milliseconds; for example, 300000 allows five minutes per request
        /// instead of the default 100 seconds.
        /// </summary>
        public NordeaCorporateAccessCommunicationModule(bool isThreeSixtyFive, int extendedTimeOut)
        {
            wsUrl = new Uri("https://ws.ebridge.prod.nordea.com/ws/CorporateFileService");
            wsCertificateUrl = new Uri("https://filetransfer.nordea.com/services/CertificateService");
            environmentString = "PRODUCTION";
            log = new StringBuilder();
            this.isThreeSixtyFive = isThreeSixtyFive;
            timeOut = extendedTimeOut;
        }

        /// <summary>
        /// Production endpoints with the default timeout and the chosen certificate storage.
        /// </summary>
        public NordeaCorporateAccessCommunicationModule(bool isThreeSixtyFive)
        {
            wsUrl = new Uri("https://ws.ebridge.prod.nordea.com/ws/CorporateFileService");
            wsCertificateUrl = new Uri("https://filetransfer.nordea.com/services/CertificateService");
            environmentString = "PRODUCTION";
            log = new StringBuilder();
            this.isThreeSixtyFive = isThreeSixtyFive;
        }

        /// <summary>
        /// Store-based certificates with a custom timeout in milliseconds.
        /// </summary>
        public NordeaCorporateAccessCommunicationModule(int extendedTimeOut)
        {
            wsUrl = new Uri("https://ws.ebridge.prod.nordea.com/ws/CorporateFileService");
            wsCertificateUrl = new Uri("https://filetransfer.nordea.com/services/CertificateService");
            environmentString = "PRODUCTION";
            log = new StringBuilder();
            isThreeSixtyFive = false;
            timeOut = extendedTimeOut;
        }

        /// <summary>
        /// Parses the node's text content, not its markup, as a new document. For example, a node
        /// whose text is the escaped string &lt;a/&gt; yields a document whose root is a.
        /// </summary>
        public DOMDocument30 GetDocumentFromNode(IXMLDOMNode node)
        {
            DOMDocument30 doc = new DOMDocument30();
            doc.loadXML(node.text);

            return doc;
        }

        /// <summary>
        /// Check whether the keyfile certificate has expired or is about to expire.
        /// </summary>
        /// <param name="keyXml"></param>
        /// <returns></returns>
        public bool CheckCertificateExpiration_COM(DOMDocument30 keyXml)
        {
            // The MSXML key document is moved into System.Xml by reparsing its serialized text, so
            // the shared loader can read it.
            XmlDocument keyFile = new XmlDocument();
            keyFile.LoadXml(keyXml.xml);
            
            // Sets custCer as a side effect; any later operation on this instance reloads it from
            // its own key XML anyway.
            GetCustomerCertificateCer(keyFile);

            // True when NotAfter falls within 30 days from now. For a certificate expiring in 20
            // days, now plus 30 days is later, so the result is true; at 45 days it is false.
            // NotAfter is converted to UTC so both sides compare in the same zone.
            if (DateTime.UtcNow.AddDays(30) > custCer.NotAfter.ToUniversalTime()) {
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Same 30-day test as CheckCertificateExpiration_COM, applied to the custCer that the
        /// calling operation has just loaded.
        /// </summary>
        private bool CheckCertificateExpiration()
        {
            if (DateTime.UtcNow.AddDays(30) > custCer.NotAfter.ToUniversalTime()) {
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Send xml-file.
        /// </summary>
        /// <param name="keyXml"></param>
        /// <param name="senderId"></param>
        /// <param name="custId"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public XmlDocument SendFile_NET(ref XmlDocument keyXml, string senderId, string custId, XmlDocument content, string targetId, string fileTypeString, string receiverIdString)
        {
            // Prepare the SOAP message and send it to bank
            try 
            {
                // Must run first: the expiry check reads custCer, and both request builders below
                // sign with it.
                GetCustomerCertificateCer(keyXml);

                // Renewal needs the holder's simple name, the activation code stored beside the
                // certificate in the key XML, and the two-letter country code from the subject.
                if (CheckCertificateExpiration()) {
                    string certificateHolder = custCer.GetNameInfo(X509NameType.SimpleName, false);
                    string activationCode = keyXml.SelectSingleNode("//custcertificatepw").InnerText;
                    // Takes the two characters after the last "C=" in the subject. For "CN=Holder,
                    // C=DK, SERIALNUMBER=123" the index lands on C=DK, so +2 and length 2 give
                    // "DK".
                    string countryCode = custCer.SubjectName.Name.Substring(custCer.SubjectName.Name.LastIndexOf("C=") + 2, 2);

                    // Replaces the caller's key document through the ref parameter: whatever
                    // RenewCertificate returns, the new key XML or an error document, is what the
                    // caller gets back. After a successful renewal custCer already holds the new
                    // certificate, so the request below is signed with it.
                    keyXml = RenewCertificate(senderId, custId, certificateHolder, activationCode, countryCode);
                }
                // Returns the signed inner request as base64, ready to be placed in the
                // ApplicationRequest element of the envelope.
                string base64EncodedCommandXmlString = CreateSendFileAppRequest(senderId, custId, content, targetId, fileTypeString);
                // Upload puts custId into the SOAP SenderId, whereas the list, user-info and
                // download operations put senderId there.
                XmlDocument soapmessage = CreateSOAPMessage(uploadFileCommandType, custId, receiverIdString, base64EncodedCommandXmlString);

                HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(wsUrl);
                webrequest.Method = "POST";
                webrequest.Timeout = timeOut;
                webrequest.ContentType = "text/xml; charset=utf-8";
                // The SOAPAction header names the operation and must agree with the uploadFilein
                // body element.
                webrequest.Headers.Add("SOAPAction", "uploadFile");
                StreamWriter strmwriter = new StreamWriter(webrequest.GetRequestStream(), Encoding.Default);
                strmwriter.Write(soapmessage.OuterXml);
                strmwriter.Flush();
                // Closing the writer completes the request body before GetResponse sends it and
                // waits for the reply.
                strmwriter.Close();

                // Timestamps bracket the round trip. The trailing SPLITME marks where AppendLog
                // splits entries, so each entry text ends with the period before it.
                log.Append("Sending file: " + DateTime.Now.ToString() + ".SPLITME");
                // An HTTP error status makes GetResponse throw WebException, which the first catch
                // below turns into an error document.
                WebResponse webresponse = webrequest.GetResponse();
                log.Append("Sending file done: " + DateTime.Now.ToString() + ".SPLITME");

                // Receive response and verify the signature
                XmlDocument xmlDocResponse = new XmlDocument();
                // Whitespace is kept because the bank's signature covers the document as received;
                // reformatting it would make verification fail.
                xmlDocResponse.PreserveWhitespace = true;
                xmlDocResponse.Load(webresponse.GetResponseStream());
                webresponse.Close();

                // A signature that fails verification and one that cannot be processed both end in
                // an error whose message is the numeric signature error code.
                if (CheckSignatureSOAPResponse(xmlDocResponse)) {
                    XmlNamespaceManager nsManager = new XmlNamespaceManager(xmlDocResponse.NameTable);
                    nsManager.AddNamespace("mod", "http://model.bxd.fi");                    // model.bxd.fi
                    nsManager.AddNamespace("", "http://www.w3.org/2000/09/xmldsig#");        // ds-Signature
                    nsManager.AddNamespace("c2b", "http://bxd.fi/xmldata/");                 // file-xml (ApplicationResponseType)

                    // Decode application response from SOAP response
                    XmlNode base64EncodedComandResponse = xmlDocResponse.SelectSingleNode("//mod:ApplicationResponse", nsManager);
                    // The inner response is base64 text, decoded with the system default code page
                    // and then parsed as its own XML document.
                    var applicationResponse = System.Text.Encoding.Default.GetString(System.Convert.FromBase64String(base64EncodedComandResponse.InnerText));

                    XmlDocument downloadFileResponseXml = new XmlDocument();
                    downloadFileResponseXml.LoadXml(applicationResponse);

                    XmlNode applicationResponseCode = downloadFileResponseXml.SelectSingleNode("//c2b:ResponseCode", nsManager);
                    XmlNode applicationResponseText = downloadFileResponseXml.SelectSingleNode("//c2b:ResponseText", nsManager);
                    // 00 is the only code treated as success, compared without case. Any other
                    // code becomes "code: text" from ResponseCode and ResponseText.
                    if (applicationResponseCode.InnerText.Equals("00", StringComparison.OrdinalIgnoreCase)) {
                        // Remove signature, we have verified it
                        XmlNode signatureNode = downloadFileResponseXml.GetElementsByTagName("Signature")[0];
                        signatureNode.ParentNode.RemoveChild(signatureNode);

                        // Log entries are added as the last child of the returned response's
                        // document element.
                        AppendLog_NET(ref downloadFileResponseXml);

                        return downloadFileResponseXml;
                    } else {
                        return CreateErrorMessage_NET(applicationResponseCode.InnerText + ": " + applicationResponseText.InnerText);
                    }
                } else {
                    return CreateErrorMessage_NET(((int)ErrorEnums.CHECKSOAPSIGNATUREERROR).ToString());
                }
            }
            catch (WebException ex)
            {
                // A WebException without a response means no HTTP reply arrived, as with a
                // timeout, so only the exception text is available.
                if (ex.Response == null) {
                    return CreateErrorMessage_NET(ex.Message);
                }
                // Otherwise the body of the HTTP error reply, for example a SOAP fault, is read
                // whole and becomes the error message verbatim.
                string error = new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();
                return CreateErrorMessage_NET(error);
            }
            catch (Exception ex)
            {
                // Any other failure, including the numbered exceptions thrown by the request
                // builders and signers, becomes an error document carrying the exception text.
                return CreateErrorMessage_NET(ex.Message);
            }
        }

        public DOMDocument30 SendFile_COM(ref DOMDocument30 keyXml, string senderId, string custId, DOMDocument30 content, string targetId, string fileTypeString, string receiverIdString)
        {
            try 
            {
                // Both MSXML inputs are reparsed into System.Xml. The content is parsed too,
                // because CreateSendFileAppRequest serializes it again before compressing.
                XmlDocument keyFile = new XmlDocument();
                keyFile.LoadXml(keyXml.xml);
                XmlDocument contentXml = new XmlDocument();
                contentXml.LoadXml(content.xml);

                GetCustomerCertificateCer(keyFile);

                if (CheckCertificateExpiration()) {
                    string certificateHolder = custCer.GetNameInfo(X509NameType.SimpleName, false);
                    string activationCode = keyFile.SelectSingleNode("//custcertificatepw").InnerText;
                    string countryCode = custCer.SubjectName.Name.Substring(custCer.SubjectName.Name.LastIndexOf("C=") + 2, 2);

                    // The renewed key XML is converted back into a fresh MSXML document and handed
                    // to the COM caller through the ref parameter.
                    keyFile = RenewCertificate(senderId, custId, certificateHolder, activationCode, countryCode);

                    keyXml = new DOMDocument30();
                    keyXml.loadXML(keyFile.OuterXml);
                }

                // From here on the flow matches SendFile_NET: sign the application request, wrap
                // it, post it and check the reply.
                string base64EncodedCommandXmlString = CreateSendFileAppRequest(senderId, custId, contentXml, targetId, fileTypeString);
                XmlDocument soapmessage = CreateSOAPMessage(uploadFileCommandType, custId, receiverIdString, base64EncodedCommandXmlString);

                HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(wsUrl);
                webrequest.Method = "POST";
                webrequest.Timeout = timeOut;
                webrequest.ContentType = "text/xml; charset=utf-8";
                webrequest.Headers.Add("SOAPAction", "uploadFile");
                // The envelope text is written as UTF-8, in line with the declared content type.
                StreamWriter strmwriter = new StreamWriter(webrequest.GetRequestStream(), Encoding.UTF8);
                strmwriter.Write(soapmessage.OuterXml);
                strmwriter.Flush();
                strmwriter.Close();

                log.Append("Sending file: " + DateTime.Now.ToString() + ".SPLITME");
                WebResponse webresponse = webrequest.GetResponse();
                log.Append("Sending file done: " + DateTime.Now.ToString() + ".SPLITME");

                XmlDocument xmlDocResponse = new XmlDocument();
                xmlDocResponse.PreserveWhitespace = true;
                xmlDocResponse.Load(webresponse.GetResponseStream());
                webresponse.Close();

                // Verify Signature
                if (CheckSignatureSOAPResponse(xmlDocResponse)) {
                    XmlNamespaceManager nsManager = new XmlNamespaceManager(xmlDocResponse.NameTable);
                    nsManager.AddNamespace("mod", "http://model.bxd.fi");                    // model.bxd.fi
                    nsManager.AddNamespace("", "http://www.w3.org/2000/09/xmldsig#");        // ds-Signature
                    nsManager.AddNamespace("c2b", "http://bxd.fi/xmldata/");                 // file-xml (ApplicationResponseType)

                    XmlNode base64EncodedComandResponse = xmlDocResponse.SelectSingleNode("//mod:ApplicationResponse", nsManager);           // Decode application response from SOAP response
                    var applicationResponse = System.Text.Encoding.Default.GetString(System.Convert.FromBase64String(base64EncodedComandResponse.InnerText));

                    XmlDocument downloadFileResponseXml = new XmlDocument();
                    downloadFileResponseXml.LoadXml(applicationResponse);

                    XmlNode applicationResponseCode = downloadFileResponseXml.SelectSingleNode("//c2b:ResponseCode", nsManager);
                    XmlNode applicationResponseText = downloadFileResponseXml.SelectSingleNode("//c2b:ResponseText", nsManager);
                    // Success handling matches SendFile_NET; the System.Xml result is then
                    // serialized and reloaded as MSXML for the COM caller.
                    if (applicationResponseCode.InnerText.Equals("00", StringComparison.OrdinalIgnoreCase)) {
                        XmlNode signatureNode = downloadFileResponseXml.GetElementsByTagName("Signature")[0];       // Remove signature, we have verified it
                        signatureNode.ParentNode.RemoveChild(signatureNode);

                        AppendLog_NET(ref downloadFileResponseXml);

                        // Logs were appended to the System.Xml copy before conversion, so they
                        // travel with the returned MSXML document.
                        DOMDocument30 doc = new DOMDocument30();
                        doc.loadXML(downloadFileResponseXml.OuterXml);
                        return doc;
                    } else {
                        return CreateErrorMessage_COM(applicationResponseCode.InnerText + ": " + applicationResponseText.InnerText);
                    }
                } else {
                    return CreateErrorMessage_COM(((int)ErrorEnums.CHECKSOAPSIGNATUREERROR).ToString());
                }
            }
            catch (Exception ex)
            {
                // There is no separate WebException branch here, so an HTTP error reply yields
                // only the exception message, not the reply body.
                return CreateErrorMessage_COM(ex.Message);
            }
        }

        /// <summary>
        /// Get list of files.
        /// </summary>
        /// <returns></returns>
        public XmlDocument GetFileList_NET(ref XmlDocument keyXml, string senderId, string custId, string statusString, string targetId, string fileTypeString, string receiverIdString)
        {
            try 
            {
                // As in the other operations, the certificate is loaded first because the expiry
                // check and both signers depend on custCer.
                GetCustomerCertificateCer(keyXml);

                if (CheckCertificateExpiration()) {
                    string certificateHolder = custCer.GetNameInfo(X509NameType.SimpleName, false);
                    string activationCode = keyXml.SelectSingleNode("//custcertificatepw").InnerText;
                    string countryCode = custCer.SubjectName.Name.Substring(custCer.SubjectName.Name.LastIndexOf("C=") + 2, 2);

                    keyXml = RenewCertificate(senderId, custId, certificateHolder, activationCode, countryCode);
                }

                // The list request filters by status, target and file type. No start or end dates
                // are passed, so those optional elements stay out of the request.
                string base64EncodedCommandXmlString = CreateGetFileListAppRequest(senderId, statusString, targetId, fileTypeString);
                // senderId serves as both the CustomerId of the inner request and the SOAP
                // SenderId. custId is used only if the certificate must be renewed.
                XmlDocument soapmessage = CreateSOAPMessage(downloadFileListCommandType, senderId, receiverIdString, base64EncodedCommandXmlString);

                HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(wsUrl);
                webrequest.Method = "POST";
                webrequest.Timeout = timeOut;
                webrequest.ContentType = "text/xml; charset=utf-8";
                // downloadFileList here must correspond to the downloadFileListin body element
                // chosen through downloadFileListCommandType.
                webrequest.Headers.Add("SOAPAction", "downloadFileList");
                StreamWriter strmwriter = new StreamWriter(webrequest.GetRequestStream(), Encoding.UTF8);
                strmwriter.Write(soapmessage.OuterXml);
                strmwriter.Flush();
                strmwriter.Close();

                log.Append("Getting filelist: " + DateTime.Now.ToString() + ".SPLITME");
                WebResponse webresponse = webrequest.GetResponse();
                log.Append("Getting filelist done: " + DateTime.Now.ToString() + ".SPLITME");

                XmlDocument xmlDocResponse = new XmlDocument();
                xmlDocResponse.PreserveWhitespace = true;
                xmlDocResponse.Load(webresponse.GetResponseStream());
                webresponse.Close();

                // Verify Signature
                if (CheckSignatureSOAPResponse(xmlDocResponse)) {
                    XmlNamespaceManager nsManager = new XmlNamespaceManager(xmlDocResponse.NameTable);
                    nsManager.AddNamespace("mod", "http://model.bxd.fi");                    // model.bxd.fi
                    nsManager.AddNamespace("", "http://www.w3.org/2000/09/xmldsig#");        // ds-Signature
                    nsManager.AddNamespace("c2b", "http://bxd.fi/xmldata/");                 // file-xml (ApplicationResponseType)

                    XmlNode base64EncodedComandResponse = xmlDocResponse.SelectSingleNode("//mod:ApplicationResponse", nsManager);           // Decode application response from SOAP response
                    var applicationResponse = System.Text.Encoding.Default.GetString(System.Convert.FromBase64String(base64EncodedComandResponse.InnerText));

                    XmlDocument downloadFileListResponseXml = new XmlDocument();
                    downloadFileListResponseXml.LoadXml(applicationResponse);

                    XmlNode applicationResponseCode = downloadFileListResponseXml.SelectSingleNode("//c2b:ResponseCode", nsManager);
                    if (applicationResponseCode.InnerText.Equals("00", StringComparison.OrdinalIgnoreCase)) {
                        // The verified Signature is removed so the caller gets the file list
                        // without it; the log is then appended in its place at the end of the
                        // root.
                        XmlNode signatureNode = downloadFileListResponseXml.GetElementsByTagName("Signature")[0];       // Remove signature, we have verified it
                        signatureNode.ParentNode.RemoveChild(signatureNode);

                        AppendLog_NET(ref downloadFileListResponseXml);

                        return downloadFileListResponseXml;
                    } else {
                        // On a non-00 code this variant reports the response code alone, without
                        // ResponseText.
                        return CreateErrorMessage_NET(applicationResponseCode.InnerText);
                    }
                } else {
                    return CreateErrorMessage_NET(((int)ErrorEnums.CHECKSOAPSIGNATUREERROR).ToString());
                }
            }
            catch (Exception ex)
            {
                return CreateErrorMessage_NET(ex.Message);
            }
        }

        public DOMDocument30 GetFileList_COM(ref DOMDocument30 keyXml, string senderId, string custId, string statusString, string targetId, string fileTypeString, string receiverIdString)
        {
            try 
            {
                XmlDocument keyFile = new XmlDocument();
                // The key document is reparsed into System.Xml so the certificate loader and
                // renewal code can use XPath on it.
                keyFile.LoadXml(keyXml.xml);

                GetCustomerCertificateCer(keyFile);

                if (CheckCertificateExpiration()) {
                    string certificateHolder = custCer.GetNameInfo(X509NameType.SimpleName, false);
                    string activationCode = keyFile.SelectSingleNode("//custcertificatepw").InnerText;
                    string countryCode = custCer.SubjectName.Name.Substring(custCer.SubjectName.Name.LastIndexOf("C=") + 2, 2);

                    keyFile = RenewCertificate(senderId, custId, certificateHolder, activationCode, countryCode);

                    // The renewed key is passed back to the COM caller as a new MSXML document.
                    keyXml = new DOMDocument30();
                    keyXml.loadXML(keyFile.OuterXml);
                }

                string base64EncodedCommandXmlString = CreateGetFileListAppRequest(senderId, statusString, targetId, fileTypeString);
                XmlDocument soapmessage = CreateSOAPMessage(downloadFileListCommandType, senderId, receiverIdString, base64EncodedCommandXmlString);

                HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(wsUrl);
                webrequest.Method = "POST";
                webrequest.Timeout = timeOut;
                webrequest.ContentType = "text/xml; charset=utf-8";
                webrequest.Headers.Add("SOAPAction", "downloadFileList");
                StreamWriter strmwriter = new StreamWriter(webrequest.GetRequestStream(), Encoding.UTF8);
                strmwriter.Write(soapmessage.OuterXml);
                strmwriter.Flush();
                strmwriter.Close();

                log.Append("Getting filelist: " + DateTime.Now.ToString() + ".SPLITME");
                WebResponse webresponse = webrequest.GetResponse();
                log.Append("Getting filelist done: " + DateTime.Now.ToString() + ".SPLITME");

                XmlDocument xmlDocResponse = new XmlDocument();
                xmlDocResponse.PreserveWhitespace = true;
                xmlDocResponse.Load(webresponse.GetResponseStream());
                webresponse.Close();

                // Verify Signature
                if (CheckSignatureSOAPResponse(xmlDocResponse)) {
                    XmlNamespaceManager nsManager = new XmlNamespaceManager(xmlDocResponse.NameTable);
                    nsManager.AddNamespace("mod", "http://model.bxd.fi");                    // model.bxd.fi
                    nsManager.AddNamespace("", "http://www.w3.org/2000/09/xmldsig#");        // ds-Signature
                    nsManager.AddNamespace("c2b", "http://bxd.fi/xmldata/");                 // file-xml (ApplicationResponseType)

                    XmlNode base64EncodedComandResponse = xmlDocResponse.SelectSingleNode("//mod:ApplicationResponse", nsManager);           // Decode application response from SOAP response
                    var applicationResponse = System.Text.Encoding.Default.GetString(System.Convert.FromBase64String(base64EncodedComandResponse.InnerText));

                    XmlDocument downloadFileListResponseXml = new XmlDocument();
                    downloadFileListResponseXml.LoadXml(applicationResponse);

                    XmlNode applicationResponseCode = downloadFileListResponseXml.SelectSingleNode("//c2b:ResponseCode", nsManager);
                    XmlNode applicationResponseText = downloadFileListResponseXml.SelectSingleNode("//c2b:ResponseText", nsManager);
                    // Unlike GetFileList_NET, a failed response here reports both the code and the
                    // text.
                    if (applicationResponseCode.InnerText.Equals("00", StringComparison.OrdinalIgnoreCase)) {
                        XmlNode signatureNode = downloadFileListResponseXml.GetElementsByTagName("Signature")[0];       // Remove signature, we have verified it
                        signatureNode.ParentNode.RemoveChild(signatureNode);

                        AppendLog_NET(ref downloadFileListResponseXml);

                        // The cleaned list, with its log appended, is reloaded as MSXML by
                        // reparsing its serialized form.
                        DOMDocument30 doc = new DOMDocument30();
                        doc.loadXML(downloadFileListResponseXml.OuterXml);
                        return doc;
                    } else {
                        return CreateErrorMessage_COM(applicationResponseCode.InnerText + ": " + applicationResponseText.InnerText);
                    }
                } else {
                    return CreateErrorMessage_COM(((int)ErrorEnums.CHECKSOAPSIGNATUREERROR).ToString());
                }
            }
            catch (Exception ex)
            {
                return CreateErrorMessage_COM(ex.Message);
            }
        }

        /// <summary>
        /// Get information about which file types the user is allowed to download or upload.
        /// </summary>
        /// <param name="keyXml"></param>
        /// <param name="custId"></param>
        /// <returns></returns>
        public XmlDocument GetUserInfo_NET(ref XmlDocument keyXml, string custId, string senderId, string receiverIdString, string targetIdString)
        {
            try
            {
                GetCustomerCertificateCer(keyXml);

                if (CheckCertificateExpiration()) {
                    string certificateHolder = custCer.GetNameInfo(X509NameType.SimpleName, false);
                    string activationCode = keyXml.SelectSingleNode("//custcertificatepw").InnerText;
                    string countryCode = custCer.SubjectName.Name.Substring(custCer.SubjectName.Name.LastIndexOf("C=") + 2, 2);

                    keyXml = RenewCertificate(senderId, custId, certificateHolder, activationCode, countryCode);
                }

                // senderId becomes the CustomerId inside the application request, and
                // targetIdString selects the target whose file types are listed.
                string base64EncodedCommandXmlString = CreateGetUserInfoAppRequest(senderId, targetIdString);
                XmlDocument soapmessage = CreateSOAPMessage(userInfoCommandType, senderId, receiverIdString, base64EncodedCommandXmlString);
                HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(wsUrl);
                webrequest.Method = "POST";
                webrequest.Timeout = timeOut;
                webrequest.ContentType = "text/xml; charset=utf-8";
                // getUserInfo pairs with the getUserInfoin body element named by
                // userInfoCommandType.
                webrequest.Headers.Add("SOAPAction", "getUserInfo");
                StreamWriter strmwriter = new StreamWriter(webrequest.GetRequestStream(), Encoding.Default);
                strmwriter.Write(soapmessage.OuterXml);
                strmwriter.Flush();
                strmwriter.Close();

                log.Append("Getting userinfo: " + DateTime.Now.ToString() + ".SPLITME");
                WebResponse webresponse = webrequest.GetResponse();
                log.Append("Getting userinfo done: " + DateTime.Now.ToString() + ".SPLITME");

                XmlDocument xmlDocResponse = new XmlDocument();
                xmlDocResponse.PreserveWhitespace = true;
                xmlDocResponse.Load(webresponse.GetResponseStream());
                webresponse.Close();

                // Verify Signature
                if (CheckSignatureSOAPResponse(xmlDocResponse)) {
                    XmlNamespaceManager nsManager = new XmlNamespaceManager(xmlDocResponse.NameTable);
                    nsManager.AddNamespace("mod", "http://model.bxd.fi");                    // model.bxd.fi
                    nsManager.AddNamespace("", "http://www.w3.org/2000/09/xmldsig#");        // ds-Signature
                    nsManager.AddNamespace("c2b", "http://bxd.fi/xmldata/");                 // file-xml (ApplicationResponseType)

                    XmlNode base64EncodedComandResponse = xmlDocResponse.SelectSingleNode("//mod:ApplicationResponse", nsManager);           // Decode application response from SOAP response
                    var applicationResponse = System.Text.Encoding.Default.GetString(System.Convert.FromBase64String(base64EncodedComandResponse.InnerText));

                    XmlDocument userInfoResponseXml = new XmlDocument();
                    userInfoResponseXml.LoadXml(applicationResponse);

                    XmlNode applicationResponseCode = userInfoResponseXml.SelectSingleNode("//c2b:ResponseCode", nsManager);
                    XmlNode applicationResponseText = userInfoResponseXml.SelectSingleNode("//c2b:ResponseText", nsManager);
                    if (applicationResponseCode.InnerText.Equals("00", StringComparison.OrdinalIgnoreCase)) {
                        // Only the UserFileTypes subtree is copied into a fresh document and
                        // returned, with the log added under its root.
                        XmlDocument userFileTypesDoc = new XmlDocument();
                        // Without a UserFileTypes element this node is null, and reading OuterXml
                        // on it throws; the catch then returns the exception text as the error.
                        XmlNode userFileTypesNode = userInfoResponseXml.SelectSingleNode("//c2b:UserFileTypes", nsManager);
                        userFileTypesDoc.LoadXml(userFileTypesNode.OuterXml);

                        // Don't remove signature, otherwise we won't be able to read this response
                        AppendLog_NET(ref userFileTypesDoc);

                        return userFileTypesDoc;
                    } else {
                        return CreateErrorMessage_NET(applicationResponseCode.InnerText + ": " + applicationResponseText.InnerText);
                    }
                } else {
                    return CreateErrorMessage_NET(((int)ErrorEnums.CHECKSOAPSIGNATUREERROR).ToString());
                }
            }
            catch (Exception ex)
            {
                return CreateErrorMessage_NET(ex.Message);
            }
        }

        public DOMDocument30 GetUserInfo_COM(ref DOMDocument30 keyXml, string custId, string senderId, string receiverIdString, string targetIdString)
        {
            try 
            {
                XmlDocument keyFile = new XmlDocument();
                keyFile.LoadXml(keyXml.xml);

                GetCustomerCertificateCer(keyFile);

                if (CheckCertificateExpiration()) {
                    string certificateHolder = custCer.GetNameInfo(X509NameType.SimpleName, false);
                    string activationCode = keyFile.SelectSingleNode("//custcertificatepw").InnerText;
                    string countryCode = custCer.SubjectName.Name.Substring(custCer.SubjectName.Name.LastIndexOf("C=") + 2, 2);

                    keyFile = RenewCertificate(senderId, custId, certificateHolder, activationCode, countryCode);

                    keyXml = new DOMDocument30();
                    keyXml.loadXML(keyFile.OuterXml);
                }
                
                // Same inner request as GetUserInfo_NET: senderId as CustomerId and the fixed
                // execution serial.
                string base64EncodedCommandXmlString = CreateGetUserInfoAppRequest(senderId, targetIdString);
                XmlDocument soapmessage = CreateSOAPMessage(userInfoCommandType, senderId, receiverIdString, base64EncodedCommandXmlString);

                HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(wsUrl);
                webrequest.Method = "POST";
                webrequest.Timeout = timeOut;
                webrequest.ContentType = "text/xml; charset=utf-8";
                webrequest.Headers.Add("SOAPAction", "getUserInfo");
                StreamWriter strmwriter = new StreamWriter(webrequest.GetRequestStream(), Encoding.UTF8);
                strmwriter.Write(soapmessage.OuterXml);
                strmwriter.Flush();
                strmwriter.Close();

                log.Append("Getting userinfo: " + DateTime.Now.ToString() + ".SPLITME");
                WebResponse webresponse = webrequest.GetResponse();
                log.Append("Getting userinfo done: " + DateTime.Now.ToString() + ".SPLITME");

                XmlDocument xmlDocResponse = new XmlDocument();
                xmlDocResponse.PreserveWhitespace = true;
                xmlDocResponse.Load(webresponse.GetResponseStream());
                webresponse.Close();

                // Verify Signature
                if (CheckSignatureSOAPResponse(xmlDocResponse)) {
                    XmlNamespaceManager nsManager = new XmlNamespaceManager(xmlDocResponse.NameTable);
                    nsManager.AddNamespace("mod", "http://model.bxd.fi");                    // model.bxd.fi
                    nsManager.AddNamespace("", "http://www.w3.org/2000/09/xmldsig#");        // ds-Signature
                    nsManager.AddNamespace("c2b", "http://bxd.fi/xmldata/");                 // file-xml (ApplicationResponseType)

                    XmlNode base64EncodedComandResponse = xmlDocResponse.SelectSingleNode("//mod:ApplicationResponse", nsManager);           // Decode application response from SOAP response
                    var applicationResponse = System.Text.Encoding.Default.GetString(System.Convert.FromBase64String(base64EncodedComandResponse.InnerText));

                    XmlDocument userInfoResponseXml = new XmlDocument();
                    userInfoResponseXml.LoadXml(applicationResponse);

                    XmlNode applicationResponseCode = userInfoResponseXml.SelectSingleNode("//c2b:ResponseCode", nsManager);
                    XmlNode applicationResponseText = userInfoResponseXml.SelectSingleNode("//c2b:ResponseText", nsManager);
                    if (applicationResponseCode.InnerText.Equals("00", StringComparison.OrdinalIgnoreCase)) {
                        // The subtree is loaded straight into MSXML, so AppendLog_COM adds the
                        // logs instead of the System.Xml logger.
                        XmlNode userFileTypesNode = userInfoResponseXml.SelectSingleNode("//c2b:UserFileTypes", nsManager);

                        // Don't remove signature, otherwise we won't be able to read this response
                        DOMDocument30 userFileTypesDoc = new DOMDocument30();
                        userFileTypesDoc.loadXML(userFileTypesNode.OuterXml);

                        AppendLog_COM(ref userFileTypesDoc);

                        return userFileTypesDoc;
                    } else {
                        return CreateErrorMessage_COM(applicationResponseCode.InnerText + ": " + applicationResponseText.InnerText);
                    }
                } else {
                    return CreateErrorMessage_COM(((int)ErrorEnums.CHECKSOAPSIGNATUREERROR).ToString());
                }
            }
            catch (Exception ex)
            {
                return CreateErrorMessage_COM(ex.Message);
            }
        }
        
        /// <summary>
        /// Get Async file(s).
        /// </summary>
        /// <param name="keyXml"></param>
        /// <param name="custId"></param>
        /// <param name="statusString"></param>
        /// <param name="files"></param>
        /// <returns></returns>
        public XmlDocument GetFiles_NET(ref XmlDocument keyXml, string senderId, string custId, string statusString, string targetId, XmlDocument files, string fileTypeString, string receiverIdString)
        {
            try 
            {
                GetCustomerCertificateCer(keyXml);

                if (CheckCertificateExpiration()) {
                    string certificateHolder = custCer.GetNameInfo(X509NameType.SimpleName, false);
                    string activationCode = keyXml.SelectSingleNode("//custcertificatepw").InnerText;
                    string countryCode = custCer.SubjectName.Name.Substring(custCer.SubjectName.Name.LastIndexOf("C=") + 2, 2);

                    keyXml = RenewCertificate(senderId, custId, certificateHolder, activationCode, countryCode);
                }

                // files lists the references to fetch; CreateGetFileAppRequest reads them from
                // unqualified Files/File elements.
                string base64EncodedCommandXmlString = CreateGetFileAppRequest(senderId, statusString, files, targetId, fileTypeString);
                XmlDocument soapmessage = CreateSOAPMessage(downloadFileCommandType, senderId, receiverIdString, base64EncodedCommandXmlString);
                HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(wsUrl);
                webrequest.Method = "POST";
                webrequest.Timeout = timeOut;
                webrequest.ContentType = "text/xml; charset=utf-8";
                // downloadFile pairs with the downloadFilein body element named by
                // downloadFileCommandType.
                webrequest.Headers.Add("SOAPAction", "downloadFile");
                StreamWriter strmwriter = new StreamWriter(webrequest.GetRequestStream(), Encoding.UTF8);
                strmwriter.Write(soapmessage.OuterXml);
                strmwriter.Flush();
                strmwriter.Close();

                log.Append("Getting files: " + DateTime.Now.ToString() + ".SPLITME");
                WebResponse webresponse = webrequest.GetResponse();
                log.Append("Getting files done: " + DateTime.Now.ToString() + ".SPLITME");

                XmlDocument xmlDocResponse = new XmlDocument();
                xmlDocResponse.PreserveWhitespace = true;
                xmlDocResponse.Load(webresponse.GetResponseStream());
                webresponse.Close();

                // Verify Signature
                if (CheckSignatureSOAPResponse(xmlDocResponse)) {
                    XmlNamespaceManager nsManager = new XmlNamespaceManager(xmlDocResponse.NameTable);
                    nsManager.AddNamespace("mod", "http://model.bxd.fi");                    // model.bxd.fi
                    nsManager.AddNamespace("", "http://www.w3.org/2000/09/xmldsig#");        // ds-Signature
                    nsManager.AddNamespace("c2b", "http://bxd.fi/xmldata/");                 // file-xml (ApplicationResponseType)

                    XmlNode base64EncodedComandResponse = xmlDocResponse.SelectSingleNode("//mod:ApplicationResponse", nsManager);           // Decode application response from SOAP response
                    var applicationResponse = System.Text.Encoding.Default.GetString(System.Convert.FromBase64String(base64EncodedComandResponse.InnerText));

                    XmlDocument downloadFileResponseXml = new XmlDocument();
                    downloadFileResponseXml.LoadXml(applicationResponse);

                    XmlNode applicationResponseCode = downloadFileResponseXml.SelectSingleNode("//c2b:ResponseCode", nsManager);
                    XmlNode applicationResponseText = downloadFileResponseXml.SelectSingleNode("//c2b:ResponseText", nsManager);
                    if (applicationResponseCode.InnerText.Equals("00", StringComparison.OrdinalIgnoreCase)) {
                        XmlDocument returnFiles = new XmlDocument();
                        // Content holds base64 of the downloaded data. It is decoded as UTF-8 and
                        // is not decompressed here.
                        XmlNode fileNode = downloadFileResponseXml.SelectSingleNode("//c2b:Content", nsManager);
                        // Splits the text wherever this exact declaration string appears, dropping
                        // empty pieces. For "<?xml version="1.0" encoding="UTF-8"?><A/><?xml
                        // version="1.0" encoding="UTF-8"?><B/>", the split gives "" , "<A/>" and
                        // "<B/>", and the empty first piece is dropped. A declaration spelled any
                        // other way does not split.
                        string[] contents = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(fileNode.InnerText)).Split(new string[] { "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" }, StringSplitOptions.RemoveEmptyEntries);
                        XmlElement root = returnFiles.CreateElement("Files");
                        // Each piece is stored as text, so every returned File element holds
                        // escaped XML that the caller must parse again.
                        foreach (var content in contents) {
                            XmlElement file = returnFiles.CreateElement("File");
                            file.InnerText = content;
                            root.AppendChild(file);
                        }
                        returnFiles.AppendChild(root);

                        AppendLog_NET(ref returnFiles);

                        return returnFiles;
                    } else {
                        return CreateErrorMessage_NET(applicationResponseCode.InnerText + ": " + applicationResponseText.InnerText);
                    }
                } else {
                    return CreateErrorMessage_NET(((int)ErrorEnums.CHECKSOAPSIGNATUREERROR).ToString());
                }
            }
            catch (Exception ex)
            {
                return CreateErrorMessage_NET(ex.Message);
            }
        }

        public DOMDocument30 GetFiles_COM(ref DOMDocument30 keyXml, string senderId, string custId, string statusString, string targetId, DOMDocument30 files, string fileTypeString, string receiverIdString)
        {
            try 
            {
                XmlDocument keyFile = new XmlDocument();
                keyFile.LoadXml(keyXml.xml);
                XmlDocument filesNode = new XmlDocument();
                // The COM list of file references is reparsed into System.Xml for
                // CreateGetFileAppRequest's XPath.
                filesNode.LoadXml(files.xml);

                GetCustomerCertificateCer(keyFile);

                if (CheckCertificateExpiration()) {
                    string certificateHolder = custCer.GetNameInfo(X509NameType.SimpleName, false);
                    string activationCode = keyFile.SelectSingleNode("//custcertificatepw").InnerText;
                    string countryCode = custCer.SubjectName.Name.Substring(custCer.SubjectName.Name.LastIndexOf("C=") + 2, 2);

                    keyFile = RenewCertificate(senderId, custId, certificateHolder, activationCode, countryCode);

                    keyXml = new DOMDocument30();
                    keyXml.loadXML(keyFile.OuterXml);
                }

                // The request and its signing proceed as in GetFiles_NET, using the converted
                // reference list.
                string base64EncodedCommandXmlString = CreateGetFileAppRequest(senderId, statusString, filesNode, targetId, fileTypeString);
                XmlDocument soapmessage = CreateSOAPMessage(downloadFileCommandType, senderId, receiverIdString, base64EncodedCommandXmlString);
                HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(wsUrl);
                webrequest.Method = "POST";
                webrequest.Timeout = timeOut;
                webrequest.ContentType = "text/xml; charset=utf-8";
                webrequest.Headers.Add("SOAPAction", "downloadFile");
                StreamWriter strmwriter = new StreamWriter(webrequest.GetRequestStream(), Encoding.UTF8);
                strmwriter.Write(soapmessage.OuterXml);
                strmwriter.Flush();
                strmwriter.Close();

                log.Append("Getting files: " + DateTime.Now.ToString() + ".SPLITME");
                WebResponse webresponse = webrequest.GetResponse();
                log.Append("Getting files done: " + DateTime.Now.ToString() + ".SPLITME");

                XmlDocument xmlDocResponse = new XmlDocument();
                xmlDocResponse.PreserveWhitespace = true;
                xmlDocResponse.Load(webresponse.GetResponseStream());
                webresponse.Close();

                // Verify Signature
                if (CheckSignatureSOAPResponse(xmlDocResponse)) {
                    XmlNamespaceManager nsManager = new XmlNamespaceManager(xmlDocResponse.NameTable);
                    nsManager.AddNamespace("mod", "http://model.bxd.fi");                    // model.bxd.fi
                    nsManager.AddNamespace("", "http://www.w3.org/2000/09/xmldsig#");        // ds-Signature
                    nsManager.AddNamespace("c2b", "http://bxd.fi/xmldata/");                 // file-xml (ApplicationResponseType)

                    XmlNode base64EncodedComandResponse = xmlDocResponse.SelectSingleNode("//mod:ApplicationResponse", nsManager);           // Decode application response from SOAP response
                    var applicationResponse = System.Text.Encoding.Default.GetString(System.Convert.FromBase64String(base64EncodedComandResponse.InnerText));

                    XmlDocument downloadFileResponseXml = new XmlDocument();
                    downloadFileResponseXml.LoadXml(applicationResponse);

                    XmlNode applicationResponseCode = downloadFileResponseXml.SelectSingleNode("//c2b:ResponseCode", nsManager);
                    XmlNode applicationResponseText = downloadFileResponseXml.SelectSingleNode("//c2b:ResponseText", nsManager);
                    if (applicationResponseCode.InnerText.Equals("00", StringComparison.OrdinalIgnoreCase)) {
                        XmlNode fileNode = downloadFileResponseXml.SelectSingleNode("//c2b:Content", nsManager);
                        // Decoding and splitting match GetFiles_NET: UTF-8 text, split on the
                        // exact UTF-8 declaration string, with empty pieces dropped.
                        string[] contents = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(fileNode.InnerText)).Split(new string[] { "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" }, StringSplitOptions.RemoveEmptyEntries);
                        XmlDocument returnFiles = new XmlDocument();

                        XmlElement filesNodeRoot = returnFiles.CreateElement("Files");
                        foreach (var content in contents) {
                            XmlElement file = returnFiles.CreateElement("File");
                            file.InnerText = content;
                            filesNodeRoot.AppendChild(file);
                        }

                        returnFiles.AppendChild(filesNodeRoot);

                        DOMDocument30 doc = new DOMDocument30();
                        doc.loadXML(returnFiles.OuterXml);

                        // Here the log is appended after conversion, on the MSXML document,
                        // whereas GetFiles_NET logs on the System.Xml document.
                        AppendLog_COM(ref doc);
                        
                        return doc;
                    } else {
                        return CreateErrorMessage_COM(applicationResponseCode.InnerText + ": " + applicationResponseText.InnerText);
                    }
                } else {
                    return CreateErrorMessage_COM(((int)ErrorEnums.CHECKSOAPSIGNATUREERROR).ToString());
                }
            }
            catch (Exception ex)
            {
                return CreateErrorMessage_COM(ex.Message);
            }
        }

        private bool CheckSignatureSOAPResponse(XmlDocument xmlDocResponse)
        {
            try
            {
                XmlNamespaceManager nsManager = new XmlNamespaceManager(xmlDocResponse.NameTable);
                nsManager.AddNamespace("wsse", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");  // wsse

                // The bank's certificate is taken from the response's own BinarySecurityToken, as
                // base64 DER.
                XmlNode bankCertificateNode = xmlDocResponse.SelectSingleNode("//wsse:BinarySecurityToken", nsManager);
                X509Certificate2 bankCertificate = new X509Certificate2(System.Convert.FromBase64String(bankCertificateNode.InnerText));

                // The response carries the bank certificate itself, so it must chain to a trusted root
                X509Chain chain = new X509Chain();
                // Revocation is not checked. Build still needs a chain to a root trusted on this
                // machine and certificates within their validity period; otherwise the method
                // returns false.
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                if (!chain.Build(bankCertificate)) {
                    return false;
                }

                // The first element in document order whose name contains "Signature" is the
                // Signature element itself, because it precedes its SignedInfo and SignatureValue
                // children.
                XmlNodeList signatureNodes = xmlDocResponse.SelectNodes(".//*[contains(name(),'Signature')]");
                SignedXmlWithId verifySignature = new SignedXmlWithId(xmlDocResponse);     // as only one "Signature" exists - the SOAP response
                verifySignature.LoadXml((XmlElement)signatureNodes[0]);
                // Checks the references and the SignatureValue with the token certificate's public
                // key. References to wsu:Id targets resolve through SignedXmlWithId.GetIdElement.
                return verifySignature.CheckSignature(bankCertificate.PublicKey.Key);
            }
            catch
            {
                // Any exception, such as a missing token or malformed base64, is rethrown with the
                // signature error code, which the callers' catch blocks return as the error
                // message.
                throw new Exception(((int)ErrorEnums.CHECKSOAPSIGNATUREERROR).ToString());
            }
        }

        private bool CheckSignatureApplicationResponse(XmlDocument xmlDocResponse)
        {
            XmlNamespaceManager nsManager = new XmlNamespaceManager(xmlDocResponse.NameTable);
            nsManager.AddNamespace("", "http://www.w3.org/2000/09/xmldsig#");        // ds-Signature
            nsManager.AddNamespace("c2b", "http://bxd.fi/xmldata/");                 // file-xml (ApplicationResponseType)

            // Only a 00 response is checked. Any other code is thrown as the exception message;
            // for example, code X throws an exception whose message is "X".
            XmlNode responseCode = xmlDocResponse.SelectSingleNode("//c2b:ResponseCode", nsManager);
            if (responseCode.InnerText.Equals("00", StringComparison.OrdinalIgnoreCase))
            {
                // The certificate is read from the first element whose name contains
                // X509Certificate, as base64 DER loaded with an empty password.
                X509Certificate2 bankCertificate = new X509Certificate2(Convert.FromBase64String(xmlDocResponse.SelectSingleNode(".//*[contains(name(),'X509Certificate')]", nsManager).InnerText), "", X509KeyStorageFlags.Exportable);

                // The first Signature-named element in document order is loaded for verification.
                XmlNodeList signatureNodes = xmlDocResponse.SelectNodes(".//*[contains(name(),'Signature')]");
                SignedXmlWithId verifySignature = new SignedXmlWithId(xmlDocResponse);
                verifySignature.LoadXml((XmlElement)signatureNodes[0]);

                return verifySignature.CheckSignature(custCer.PublicKey.Key);
            }
            throw new Exception(responseCode.InnerText);
        }

        private void GetCustomerCertificateCer(XmlDocument keyXml)
        {
            // Usercertificate is used in datafile encryption - it's not the same as bank/company certificate!!!
            try {
                // Embedded form: custcertificate has substring children whose joined texts give
                // the base64 PFX written by BuildCertificateXml(X509Certificate2, string).
                if (isThreeSixtyFive) {
                    XmlNode certificateNode = keyXml.SelectSingleNode("//custcertificate");
                    string certificatePassword = keyXml.SelectSingleNode("//custcertificatepw").InnerText;
                    string certificateText = GetCertificateChildNodes(certificateNode);
                    // Loaded with an empty password, matching CreatePfx, which saves without one.
                    // The key is machine-stored, persisted and exportable, which the signers need
                    // because they export the private key as XML.
                    custCer = new X509Certificate2(Convert.FromBase64String(certificateText), "", X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
                } else {
                    // Store form: custcertificate holds the serial number written by
                    // BuildCertificateXml(string, string) after the certificate was added to the
                    // store.
                    string serialNumber = keyXml.SelectSingleNode("//custcertificate").InnerText;
                    string certificatePassword = keyXml.SelectSingleNode("//custcertificatepw").InnerText;
                    X509Store certStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                    certStore.Open(OpenFlags.ReadOnly);
                    // Searches CurrentUser\My by serial number with validOnly false, so expired or
                    // untrusted certificates are still found; that lets the expiry check see a
                    // nearly expired one and renew it.
                    X509Certificate2Collection certs = certStore.Certificates.Find(X509FindType.FindBySerialNumber, serialNumber, false);
                    // custCer is replaced only when exactly one certificate matches. With zero or
                    // several matches it keeps whatever it held before, which is null on a fresh
                    // instance.
                    if (certs != null && certs.Count == 1) {
                        custCer = certs[0];
                    } else {
                        certStore.Close();
                    }
                }
            } catch (Exception) {
                // Any failure, such as a missing custcertificatepw element or bad base64,
                // collapses into this single message.
                throw new Exception("No valid certificate was found");
            }
        }

        /// <summary>
        /// Requests a replacement certificate through a request signed with the current custCer,
        /// stores it in the same way as GetCertificate, and returns the new key XML. Every failure
        /// returns an error document instead of throwing.
        /// </summary>
        private XmlDocument RenewCertificate(string senderId, string custId, string certificateHolder, string activationCode, string countryCode)
        {
            try 
            {
                HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(wsCertificateUrl);
                webrequest.Method = "POST";
                webrequest.Timeout = timeOut;
                webrequest.ContentType = "text/xml; charset=utf-8";
                // The header name differs in case from the file service calls; HTTP header names
                // are case-insensitive.
                webrequest.Headers.Add("soapAction", "getCertificate");
                // Building the request generates the new key pair in cerKp, and it also signs the
                // request with the old custCer. Both must happen before the response below
                // replaces custCer.
                XmlDocument soapmessage = CreateRenewSoapCertificateRequest(senderId, custId, certificateHolder, countryCode);
                StreamWriter strmwriter = new StreamWriter(webrequest.GetRequestStream(), Encoding.Default);
                strmwriter.Write(soapmessage.OuterXml);
                strmwriter.Flush();
                strmwriter.Close();

                WebResponse webresponse = webrequest.GetResponse();

                XmlDocument xmlDocResponse = new XmlDocument();
                xmlDocResponse.PreserveWhitespace = true;
                xmlDocResponse.Load(webresponse.GetResponseStream());
                webresponse.Close();

                XmlNamespaceManager nsManager = new XmlNamespaceManager(xmlDocResponse.NameTable);
                nsManager.AddNamespace("cer", "http://bxd.fi/CertificateService");                          // CertificateService
                nsManager.AddNamespace("bxd", "http://filetransfer.nordea.com/xmldata/");                   // CertificateService-xml (ApplicationResponseType)

                // The certificate service answers under its own namespaces, cer for the envelope
                // and bxd for the decoded inner response.
                XmlNode base64EncodedComandResponse = xmlDocResponse.SelectSingleNode("//cer:ApplicationResponse", nsManager);           // Decode application response from SOAP response
                var applicationResponse = System.Text.Encoding.Default.GetString(System.Convert.FromBase64String(base64EncodedComandResponse.InnerText));

                XmlDocument downloadCertificateResponseXml = new XmlDocument();
                downloadCertificateResponseXml.LoadXml(applicationResponse);

                XmlNode applicationResponseCode = downloadCertificateResponseXml.SelectSingleNode("//bxd:ResponseCode", nsManager);
                XmlNode applicationResponseText = downloadCertificateResponseXml.SelectSingleNode("//bxd:ResponseText", nsManager);
                if (applicationResponseCode.InnerText.Equals("00", StringComparison.OrdinalIgnoreCase)) {
                    // The certificate sits in a nested Certificate element inside
                    // Certificates/Certificate of the decoded response.
                    XmlNode responseCerNode = downloadCertificateResponseXml.SelectSingleNode("//bxd:Certificates/bxd:Certificate/bxd:Certificate", nsManager);
                    string cer = responseCerNode.InnerText;
                    // The returned data is opened with the activation code as its password.
                    custCer = new X509Certificate2(Convert.FromBase64String(cer), activationCode, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

                    // Creates a machine key container, named by a new GUID or on Mono by
                    // StoreKeyContainer's hash name. cerKp's private key is imported into it and
                    // persisted, so the store can pair the key with the certificate.
                    RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider(StoreKeyContainer(custCer, new CspParameters() { KeyContainerName = Guid.NewGuid().ToString(), KeyNumber = 1, Flags = CspProviderFlags.UseMachineKeyStore }));
                    rsaProvider.ImportParameters(Org.BouncyCastle.Security.DotNetUtilities.ToRSAParameters(cerKp.Private as RsaPrivateCrtKeyParameters));
                    rsaProvider.PersistKeyInCsp = true;
                    // The final custCer is a PFX of the returned certificate joined with cerKp's
                    // private key, reloaded with the empty password that CreatePfx uses.
                    custCer = new X509Certificate2(CreatePfx(custCer, cerKp.Private), "", X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

                    // The embedded form returns the whole certificate and key inside the key XML.
                    // The store form adds the certificate to CurrentUser\My and returns only its
                    // serial.
                    if (isThreeSixtyFive) {
                        return BuildCertificateXml(custCer, activationCode);
                    } else {
                        X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                        store.Open(OpenFlags.ReadWrite);
                        store.Add(custCer);
                        store.Close();

                        return BuildCertificateXml(custCer.SerialNumber, activationCode);
                    }
                } else {
                    return CreateErrorMessage_NET(applicationResponseCode.InnerText + ": " + applicationResponseText.InnerText);
                }
            } catch (Exception) {
                // Any exception, network or parsing, yields only the renewal error code; the
                // original exception text is dropped.
                return CreateErrorMessage_NET(((int)ErrorEnums.RENEWCERTIFICATEERROR).ToString());
            }
        }

        /// <summary>
        /// Enrols a certificate without needing an existing one. The request is vouched for by an
        /// HMAC of the PKCS#10 data keyed with the activation code rather than by a signature, then
        /// handled like a renewal response.
        /// </summary>
        public XmlDocument GetCertificate(string senderId, string targetId, string certificateHolder, string activationCode, string countryCode)
        {
            try 
            {
                HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(wsCertificateUrl);
                webrequest.Method = "POST";
                webrequest.Timeout = timeOut;
                webrequest.ContentType = "text/xml; charset=utf-8";
                webrequest.Headers.Add("soapAction", "getCertificate");
                // targetId becomes both the SOAP SenderId and the serial number in the requested
                // certificate's subject, while senderId becomes the CustomerId.
                XmlDocument soapmessage = CreateSoapCertificateRequest(senderId, targetId, certificateHolder, activationCode, countryCode);
                StreamWriter strmwriter = new StreamWriter(webrequest.GetRequestStream(), Encoding.Default);
                strmwriter.Write(soapmessage.OuterXml);
                strmwriter.Flush();
                strmwriter.Close();

                WebResponse webresponse = webrequest.GetResponse();

                XmlDocument xmlDocResponse = new XmlDocument();
                xmlDocResponse.PreserveWhitespace = true;
                xmlDocResponse.Load(webresponse.GetResponseStream());
                webresponse.Close();

                XmlNamespaceManager nsManager = new XmlNamespaceManager(xmlDocResponse.NameTable);
                nsManager.AddNamespace("cer", "http://bxd.fi/CertificateService");                          // CertificateService
                nsManager.AddNamespace("bxd", "http://filetransfer.nordea.com/xmldata/");                   // CertificateService-xml (ApplicationResponseType)

                XmlNode base64EncodedComandResponse = xmlDocResponse.SelectSingleNode("//cer:ApplicationResponse", nsManager);           // Decode application response from SOAP response
                var applicationResponse = System.Text.Encoding.Default.GetString(System.Convert.FromBase64String(base64EncodedComandResponse.InnerText));

                XmlDocument downloadCertificateResponseXml = new XmlDocument();
                downloadCertificateResponseXml.LoadXml(applicationResponse);

                XmlNode applicationResponseCode = downloadCertificateResponseXml.SelectSingleNode("//bxd:ResponseCode", nsManager);
                XmlNode applicationResponseText = downloadCertificateResponseXml.SelectSingleNode("//bxd:ResponseText", nsManager);
                if (applicationResponseCode.InnerText.Equals("00", StringComparison.OrdinalIgnoreCase)) {
                    XmlNode responseCerNode = downloadCertificateResponseXml.SelectSingleNode("//bxd:Certificates/bxd:Certificate/bxd:Certificate", nsManager);
                    string cer = responseCerNode.InnerText;

                    // activation code is cpw
                    custCer = new X509Certificate2(Convert.FromBase64String(cer), activationCode, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

                    // Same key pairing as RenewCertificate: import cerKp's private key into a
                    // persisted container, then rebuild custCer as a PFX with that key.
                    RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider(StoreKeyContainer(custCer, new CspParameters() { KeyContainerName = Guid.NewGuid().ToString(), KeyNumber = 1, Flags = CspProviderFlags.UseMachineKeyStore }));
                    rsaProvider.ImportParameters(Org.BouncyCastle.Security.DotNetUtilities.ToRSAParameters(cerKp.Private as RsaPrivateCrtKeyParameters));
                    rsaProvider.PersistKeyInCsp = true;
                    custCer = new X509Certificate2(CreatePfx(custCer, cerKp.Private), "", X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

                    // Storage follows isThreeSixtyFive: either the PFX embedded in the key XML, or
                    // the store with only the serial recorded.
                    if (isThreeSixtyFive) {
                        return BuildCertificateXml(custCer, activationCode);
                    } else {
                        X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                        store.Open(OpenFlags.ReadWrite);
                        store.Add(custCer);
                        store.Close();

                        return BuildCertificateXml(custCer.SerialNumber, activationCode);
                    }
                } else {
                    return CreateErrorMessage_NET(applicationResponseCode.InnerText + ": " + applicationResponseText.InnerText);
                }
            } catch (Exception) {
                return CreateErrorMessage_NET(((int)ErrorEnums.GETCERTIFICATEERROR).ToString());
            }
        }

        /// <summary>
        /// The COM form always uses the certificate store and the serial-number key XML, whatever
        /// isThreeSixtyFive says.
        /// </summary>
        public DOMDocument30 GetCertificate_COM(string senderId, string custId, string certificateHolder, string activationCode, string countryCode)
        {
            try 
            {
                HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(wsCertificateUrl);
                webrequest.Method = "POST";
                webrequest.Timeout = timeOut;
                webrequest.ContentType = "text/xml; charset=utf-8";
                webrequest.Headers.Add("soapAction", "getCertificate");
                XmlDocument soapmessage = CreateSoapCertificateRequest(senderId, custId, certificateHolder, activationCode, countryCode);
                StreamWriter strmwriter = new StreamWriter(webrequest.GetRequestStream(), Encoding.Default);
                strmwriter.Write(soapmessage.OuterXml);
                strmwriter.Flush();
                strmwriter.Close();

                WebResponse webresponse = webrequest.GetResponse();

                XmlDocument xmlDocResponse = new XmlDocument();
                xmlDocResponse.PreserveWhitespace = true;
                xmlDocResponse.Load(webresponse.GetResponseStream());
                webresponse.Close();

                XmlNamespaceManager nsManager = new XmlNamespaceManager(xmlDocResponse.NameTable);
                nsManager.AddNamespace("cer", "http://bxd.fi/CertificateService");                          // CertificateService
                nsManager.AddNamespace("bxd", "http://filetransfer.nordea.com/xmldata/");                   // CertificateService-xml (ApplicationResponseType)

                XmlNode base64EncodedComandResponse = xmlDocResponse.SelectSingleNode("//cer:ApplicationResponse", nsManager);           // Decode application response from SOAP response
                var applicationResponse = System.Text.Encoding.Default.GetString(System.Convert.FromBase64String(base64EncodedComandResponse.InnerText));

                XmlDocument downloadCertificateResponseXml = new XmlDocument();
                downloadCertificateResponseXml.LoadXml(applicationResponse);

                XmlNode applicationResponseCode = downloadCertificateResponseXml.SelectSingleNode("//bxd:ResponseCode", nsManager);
                XmlNode applicationResponseText = downloadCertificateResponseXml.SelectSingleNode("//bxd:ResponseText", nsManager);
                if (applicationResponseCode.InnerText.Equals("00", StringComparison.OrdinalIgnoreCase)) {
                    XmlNode responseCerNode = downloadCertificateResponseXml.SelectSingleNode("//bxd:Certificates/bxd:Certificate/bxd:Certificate", nsManager);
                    string cer = responseCerNode.InnerText;

                    // activation code is cpw
                    custCer = new X509Certificate2(Convert.FromBase64String(cer), activationCode, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

                    // Key pairing matches GetCertificate, so the stored certificate has a usable
                    // private key.
                    RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider(StoreKeyContainer(custCer, new CspParameters() { KeyContainerName = Guid.NewGuid().ToString(), KeyNumber = 1, Flags = CspProviderFlags.UseMachineKeyStore }));
                    rsaProvider.ImportParameters(Org.BouncyCastle.Security.DotNetUtilities.ToRSAParameters(cerKp.Private as RsaPrivateCrtKeyParameters));
                    rsaProvider.PersistKeyInCsp = true;
                    custCer = new X509Certificate2(CreatePfx(custCer, cerKp.Private), "", X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

                    // The certificate is added to CurrentUser\My, where GetCustomerCertificateCer
                    // later finds it by the serial returned below.
                    X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                    store.Open(OpenFlags.ReadWrite);
                    store.Add(custCer);
                    store.Close();

                    DOMDocument30 doc = new DOMDocument30();
                    XmlDocument xml = BuildCertificateXml(custCer.SerialNumber, activationCode);
                    doc.loadXML(xml.OuterXml);

                    return doc;
                } else {
                    return CreateErrorMessage_COM(applicationResponseCode.InnerText + ": " + applicationResponseText.InnerText);
                }
            } catch (Exception) {
                return CreateErrorMessage_COM(((int)ErrorEnums.GETCERTIFICATEERROR).ToString());
            }
        }

        /// <summary>
        /// Produces
        /// &lt;certificate&gt;&lt;custcertificate&gt;serial&lt;/custcertificate&gt;&lt;custcertificatepw&gt;password&lt;/custcertificatepw&gt;&lt;/certificate&gt;,
        /// the store form that GetCustomerCertificateCer reads when isThreeSixtyFive is false.
        /// </summary>
        private XmlDocument BuildCertificateXml(string serialNumber, string password)
        {
            XmlDocument xmlDocument = new XmlDocument();
            XmlElement certificateElement = xmlDocument.CreateElement("certificate");

            XmlElement customerCertificateElement = xmlDocument.CreateElement("custcertificate");
            customerCertificateElement.InnerText = serialNumber;
            XmlElement customerPasswordElement = xmlDocument.CreateElement("custcertificatepw");
            customerPasswordElement.InnerText = password;

            certificateElement.AppendChild(customerCertificateElement);
            certificateElement.AppendChild(customerPasswordElement);
            xmlDocument.AppendChild(certificateElement);

            return xmlDocument;
        }

        /// <summary>
        /// Generates a new 1024-bit RSA pair and stores it in cerKp for when the certificate
        /// arrives. It returns a DER-encoded PKCS#10 request for the subject CN, C and
        /// SERIALNUMBER.
        /// </summary>
        private byte[] GetPKCS10Request(string certificateHolder, string serialNumber, string countryCode)
        {
            RsaKeyPairGenerator g = new RsaKeyPairGenerator();
            // SecureRandom is fed by BouncyCastle's CryptoApiRandomGenerator, which draws from the
            // platform's cryptographic generator.
            g.Init(new KeyGenerationParameters(new SecureRandom(new CryptoApiRandomGenerator()), 1024));
            cerKp = g.GenerateKeyPair();

            IDictionary attrs = new Hashtable();
            attrs[X509Name.CN] = certificateHolder;
            attrs[X509Name.C] = countryCode;
            attrs[X509Name.SerialNumber] = serialNumber;
            // The ArrayList fixes the attribute order in the subject as CN, C, SERIALNUMBER; the
            // Hashtable only maps each attribute to its value.
            X509Name subject = new X509Name(new ArrayList { X509Name.CN, X509Name.C, X509Name.SerialNumber }, attrs);

            return GeneratePKCS10CertificationRequest(subject, cerKp.Private, cerKp.Public);
        }

        /// <summary>
        /// Builds a PKCS#10 request signed with SHA1withRSA by the new private key, carrying a
        /// critical KeyUsage extension for key encipherment and certificate signing.
        /// </summary>
        private byte[] GeneratePKCS10CertificationRequest(X509Name subject, AsymmetricKeyParameter privateKey, AsymmetricKeyParameter publicKey)
        {
            try
            {
                // X509Extensions attribute
                KeyUsage usage = new KeyUsage(KeyUsage.KeyEncipherment | KeyUsage.KeyCertSign);
                X509ExtensionsGenerator extgen = new X509ExtensionsGenerator();
                extgen.AddExtension(X509Extensions.KeyUsage, true, usage);
                AttributeX509 extensions = new AttributeX509(PkcsObjectIdentifiers.Sha1WithRsaEncryption, new DerSet(extgen.Generate()));
                // Certification Request        "SHA1WITHRSAENCRYPTION"
                Pkcs10CertificationRequest kpGen = new Pkcs10CertificationRequest(new Asn1SignatureFactory("SHA1WITHRSA", privateKey), subject, publicKey, new DerSet(extensions));
                return kpGen.GetDerEncoded();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private XmlDocument CreateSoapCertificateRequest(string senderId, string targetId, string certificateHolder, string activationCode, string countryCode)
        {
            XmlDocument soapMessage = new XmlDocument();
            // The returned declaration node is never added to the document, so OuterXml starts
            // directly with the envelope element.
            soapMessage.CreateXmlDeclaration("1.0", "UTF-8", string.Empty);

            // Builds the getCertificatein envelope with an empty SOAP header, so this request
            // carries no WS-Security signature.
            XmlElement root = soapMessage.CreateElement("soapenv:Envelope", "http://schemas.xmlsoap.org/soap/envelope/");
            root.SetAttribute("xmlns:cer", "http://bxd.fi/CertificateService");

            // Create Header
            XmlElement header = soapMessage.CreateElement("soapenv:Header", "http://schemas.xmlsoap.org/soap/envelope/");
            root.AppendChild(header);

            // Create body
            XmlElement body = soapMessage.CreateElement("soapenv:Body", "http://schemas.xmlsoap.org/soap/envelope/");
            XmlElement getCertificateElement = soapMessage.CreateElement("cer:getCertificatein", "http://bxd.fi/CertificateService");

            XmlElement requestHeaderElement = soapMessage.CreateElement("cer:RequestHeader", "http://bxd.fi/CertificateService");
            XmlElement senderElement = soapMessage.CreateElement("cer:SenderId", "http://bxd.fi/CertificateService");
            senderElement.InnerText = targetId;
            XmlElement requestidElement = soapMessage.CreateElement("cer:RequestId", "http://bxd.fi/CertificateService");
            // A GUID string is 36 characters, so the RequestId keeps its first 30 characters,
            // cutting off the end of the last group.
            requestidElement.InnerText = Guid.NewGuid().ToString().Substring(0, 30);
            XmlElement timestampElement = soapMessage.CreateElement("cer:Timestamp", "http://bxd.fi/CertificateService");
            // T and Z are literal characters in this format, so a time of 14:05:09 UTC is written
            // as …T14:05:09Z.
            timestampElement.InnerText = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");

            requestHeaderElement.AppendChild(senderElement);
            requestHeaderElement.AppendChild(requestidElement);
            requestHeaderElement.AppendChild(timestampElement);

            getCertificateElement.AppendChild(requestHeaderElement);

            XmlElement applicationRequest = soapMessage.CreateElement("cer:ApplicationRequest", "http://bxd.fi/CertificateService");
            // Filling this element generates the key pair in cerKp as a side effect, through
            // CreateCertApplicationRequest and GetPKCS10Request.
            applicationRequest.InnerText = CreateCertApplicationRequest(senderId, targetId, activationCode, certificateHolder, countryCode);
            getCertificateElement.AppendChild(applicationRequest);

            body.AppendChild(getCertificateElement);
            root.AppendChild(body);
            soapMessage.AppendChild(root);

            return soapMessage;
        }

        /// <summary>
        /// Same envelope as CreateSoapCertificateRequest, but with custId as SenderId and an
        /// ApplicationRequest signed with the current custCer instead of carrying an HMAC.
        /// </summary>
        private XmlDocument CreateRenewSoapCertificateRequest(string senderId, string custId, string certificateHolder, string countryCode)
        {
            XmlDocument soapMessage = new XmlDocument();
            soapMessage.CreateXmlDeclaration("1.0", "UTF-8", string.Empty);

            XmlElement root = soapMessage.CreateElement("soapenv:Envelope", "http://schemas.xmlsoap.org/soap/envelope/");
            root.SetAttribute("xmlns:cer", "http://bxd.fi/CertificateService");

            // Create Header
            XmlElement header = soapMessage.CreateElement("soapenv:Header", "http://schemas.xmlsoap.org/soap/envelope/");
            root.AppendChild(header);

            // Create body
            XmlElement body = soapMessage.CreateElement("soapenv:Body", "http://schemas.xmlsoap.org/soap/envelope/");
            XmlElement getCertificateElement = soapMessage.CreateElement("cer:getCertificatein", "http://bxd.fi/CertificateService");

            XmlElement requestHeaderElement = soapMessage.CreateElement("cer:RequestHeader", "http://bxd.fi/CertificateService");
            XmlElement senderElement = soapMessage.CreateElement("cer:SenderId", "http://bxd.fi/CertificateService");
            senderElement.InnerText = custId;
            XmlElement requestidElement = soapMessage.CreateElement("cer:RequestId", "http://bxd.fi/CertificateService");
            requestidElement.InnerText = Guid.NewGuid().ToString().Substring(0, 30);
            XmlElement timestampElement = soapMessage.CreateElement("cer:Timestamp", "http://bxd.fi/CertificateService");
            timestampElement.InnerText = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");

            requestHeaderElement.AppendChild(senderElement);
            requestHeaderElement.AppendChild(requestidElement);
            requestHeaderElement.AppendChild(timestampElement);
            getCertificateElement.AppendChild(requestHeaderElement);


            XmlElement applicationRequest = soapMessage.CreateElement("cer:ApplicationRequest", "http://bxd.fi/CertificateService");
            // This call both generates the new key pair and signs with the old custCer, so it must
            // run before custCer is replaced.
            applicationRequest.InnerText = CreateRenewCertApplicationRequest(senderId, custId, certificateHolder, countryCode);
            getCertificateElement.AppendChild(applicationRequest);

            body.AppendChild(getCertificateElement);
            root.AppendChild(body);
            soapMessage.AppendChild(root);

            return soapMessage;
        }

        private string CreateCertApplicationRequest(string senderId, string targetId, string activationCode, string certificateHolder, string countryCode)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("CertApplicationRequest", "http://filetransfer.nordea.com/xmldata/");        // ns

            XmlElement custIdElement = doc.CreateElement("CustomerId", "http://filetransfer.nordea.com/xmldata/");         // ns
            custIdElement.InnerText = senderId;                                         // Use company id as userId

            XmlElement timestampElement = doc.CreateElement("Timestamp", "http://filetransfer.nordea.com/xmldata/");       // ns
            timestampElement.InnerText = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");      // UTC time!

            XmlElement environmentElement = doc.CreateElement("Environment", "http://filetransfer.nordea.com/xmldata/");   // ns
            environmentElement.InnerText = environmentString;                                                   // environment type

            XmlElement softwareIdElement = doc.CreateElement("SoftwareId", "http://filetransfer.nordea.com/xmldata/");     // ns
            softwareIdElement.InnerText = userAgentString;                                                // software id here

            XmlElement commandElement = doc.CreateElement("Command", "http://filetransfer.nordea.com/xmldata/");           // ns
            commandElement.InnerText = "GetCertificate";                                                        // getcertificate

            XmlElement serviceElement = doc.CreateElement("Service", "http://filetransfer.nordea.com/xmldata/");           // ns
            serviceElement.InnerText = "service";

            XmlElement contentElement = doc.CreateElement("Content", "http://filetransfer.nordea.com/xmldata/");           // ns
            // targetId is used as the serial number in the requested certificate's subject.
            byte[] derEncodedPkcs10 = GetPKCS10Request(certificateHolder, targetId, countryCode);
            contentElement.InnerText = System.Convert.ToBase64String(derEncodedPkcs10);

            XmlElement hmacElement = doc.CreateElement("HMAC", "http://filetransfer.nordea.com/xmldata/");
            // The HMAC covers exactly the DER bytes that were base64-encoded into Content, so both
            // must come from the same array.
            hmacElement.InnerText = CreateHMACSignature(activationCode, derEncodedPkcs10);

            // Add elements to command node
            root.AppendChild(custIdElement);
            root.AppendChild(timestampElement);
            root.AppendChild(environmentElement);
            root.AppendChild(softwareIdElement);
            root.AppendChild(commandElement);
            root.AppendChild(serviceElement);
            root.AppendChild(contentElement);
            root.AppendChild(hmacElement);

            doc.AppendChild(root);

            // The document is turned into bytes with the system default code page and then
            // base64-encoded for the ApplicationRequest element.
            return System.Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(doc.OuterXml));
        }

        private string CreateRenewCertApplicationRequest(string senderId, string custId, string certificateHolder, string countryCode)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("CertApplicationRequest", "http://filetransfer.nordea.com/xmldata/");        // ns

            XmlElement custIdElement = doc.CreateElement("CustomerId", "http://filetransfer.nordea.com/xmldata/");         // ns
            custIdElement.InnerText = senderId;                                         // Use company id as userId 

            XmlElement timestampElement = doc.CreateElement("Timestamp", "http://filetransfer.nordea.com/xmldata/");       // ns
            timestampElement.InnerText = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");      // UTC time!

            XmlElement environmentElement = doc.CreateElement("Environment", "http://filetransfer.nordea.com/xmldata/");   // ns
            environmentElement.InnerText = environmentString;                                                   // environment type

            XmlElement softwareIdElement = doc.CreateElement("SoftwareId", "http://filetransfer.nordea.com/xmldata/");     // ns
            softwareIdElement.InnerText = userAgentString;                                                // software id here 

            XmlElement commandElement = doc.CreateElement("Command", "http://filetransfer.nordea.com/xmldata/");           // ns
            commandElement.InnerText = "GetCertificate";                                                        // getcertificate

            XmlElement serviceElement = doc.CreateElement("Service", "http://filetransfer.nordea.com/xmldata/");           // ns
            serviceElement.InnerText = "service";

            XmlElement contentElement = doc.CreateElement("Content", "http://filetransfer.nordea.com/xmldata/");           // ns
            // Content!
            byte[] derEncodedPkcs10 = GetPKCS10Request(certificateHolder, custId, countryCode);
            contentElement.InnerText = System.Convert.ToBase64String(derEncodedPkcs10);

            // Add elements to command node
            root.AppendChild(custIdElement);
            root.AppendChild(timestampElement);
            root.AppendChild(environmentElement);
            root.AppendChild(softwareIdElement);
            root.AppendChild(commandElement);
            root.AppendChild(serviceElement);
            root.AppendChild(contentElement);

            doc.AppendChild(root);

            // The signature is appended as the root's last child, after Content, and is made with
            // the certificate being replaced.
            SignApplicationRequest(custCer, ref doc);               // Sign Application request xml

            return System.Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(doc.OuterXml));
        }

        /// <summary>
        /// HMAC-SHA1 keyed with the UTF-8 bytes of the activation code, returned as base64. The
        /// 20-byte tag becomes 28 base64 characters.
        /// </summary>
        private string CreateHMACSignature(string secret, byte[] derEncodedPkcs10)
        {
            // Calculate based on HMAC specification, secret in activation code
            HMAC hmacAlgorithm = new HMACSHA1(System.Text.Encoding.UTF8.GetBytes(secret));
            return System.Convert.ToBase64String(hmacAlgorithm.ComputeHash(derEncodedPkcs10));
        }

        /// <summary>
        /// Create SOAP message for request to Nordea CorporateFileService.
        /// </summary>
        /// <param name="commandType"></param>
        /// <param name="custId"></param>
        /// <param name="receiverIdString"></param>
        /// <param name="base64EncodedAppRequest"></param>
        /// <returns></returns>
        private XmlDocument CreateSOAPMessage(string commandType, string custId, string receiverIdString, string base64EncodedAppRequest)
        {
            try 
            {
                XmlDocument xmlDocumentSoapMessage = new XmlDocument();
                XmlElement SOAPMessage;
                xmlDocumentSoapMessage.CreateXmlDeclaration("1.0", "UTF-8", string.Empty);

                // Whitespace is not preserved while the envelope is built; it is signed as this
                // in-memory tree and then serialized with OuterXml.
                xmlDocumentSoapMessage.PreserveWhitespace = false;

                // Root-node with namespaces and declarations
                SOAPMessage = xmlDocumentSoapMessage.CreateElement("soapenv:Envelope", "http://schemas.xmlsoap.org/soap/envelope/");      // xmlns:soapenv
                SOAPMessage.SetAttribute("xmlns:cor", "http://bxd.fi/CorporateFileService");
                SOAPMessage.SetAttribute("xmlns:mod", "http://model.bxd.fi");
                
                // Create SOAP-Header
                XmlElement header = xmlDocumentSoapMessage.CreateElement("soapenv:Header", "http://schemas.xmlsoap.org/soap/envelope/");        // xmlns:soapenv
                XmlElement security = xmlDocumentSoapMessage.CreateElement("wsse:Security", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");      // xmlns:wsse
                security.SetAttribute("xmlns:wsu", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
                // mustUnderstand is placed in the SOAP envelope namespace with value 1, marking
                // the Security header as one the receiver must process.
                security.SetAttribute("mustUnderstand", "http://schemas.xmlsoap.org/soap/envelope/", "1");

                XmlElement timestamp = xmlDocumentSoapMessage.CreateElement("wsu:Timestamp", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
                // The Timestamp gets a wsu:Id of TS- plus a GUID. SignSoap covers only the Body,
                // so the Timestamp is not signed.
                timestamp.SetAttribute("Id", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd", "TS-" + Guid.NewGuid().ToString());
                XmlElement created = xmlDocumentSoapMessage.CreateElement("wsu:Created", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
                created.InnerText = DateTime.UtcNow.ToString("o");
                XmlElement expires = xmlDocumentSoapMessage.CreateElement("wsu:Expires", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
                // Expires is one minute after Created; for example, Created at 14:05:09 UTC gives
                // Expires at 14:06:09, both in round-trip "o" format.
                expires.InnerText = DateTime.UtcNow.AddMinutes(1).ToString("o");    // + 1min
                timestamp.AppendChild(created);
                timestamp.AppendChild(expires);

                // Add elements to Header
                security.AppendChild(timestamp);
                header.AppendChild(security);
                SOAPMessage.AppendChild(header);

                // Create SOAP-Body
                XmlElement body = xmlDocumentSoapMessage.CreateElement("soapenv:Body", "http://schemas.xmlsoap.org/soap/envelope/");      // xmlns:soapenv
                // The Body gets a wsu:Id of "id-" plus the first 8 characters of a GUID, such as
                // id-3f2a9c1b. SignSoap signs the element with this id, and SignedXmlWithId
                // resolves it by its wsu-qualified attribute.
                string timestampId = "id-" + Guid.NewGuid().ToString().Substring(0, 8);        // generate id for Timestamp signature
                body.SetAttribute("xmlns:wsu", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
                body.SetAttribute("Id", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd", timestampId);
                
                // Command element
                XmlElement uploadFileElement = xmlDocumentSoapMessage.CreateElement("cor:" + commandType, "http://bxd.fi/CorporateFileService");

                // Customer Id - Sender Id
                XmlElement requestHeaderElement = xmlDocumentSoapMessage.CreateElement("mod:RequestHeader", "http://model.bxd.fi");
                XmlElement senderElement = xmlDocumentSoapMessage.CreateElement("mod:SenderId", "http://model.bxd.fi");
                senderElement.InnerText = custId;
                // New request id for every request!
                XmlElement requestidElement = xmlDocumentSoapMessage.CreateElement("mod:RequestId", "http://model.bxd.fi");
                requestidElement.InnerText = Guid.NewGuid().ToString();
                XmlElement timestampRequestElement = xmlDocumentSoapMessage.CreateElement("mod:Timestamp", "http://model.bxd.fi");
                // DateTime as UTC-time
                timestampRequestElement.InnerText = DateTime.UtcNow.ToString("O");
                // Final value, for example …T14:05:09.123Z: milliseconds, with K rendering a UTC
                // time as Z.
                timestampRequestElement.InnerText = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffK");
                XmlElement languageElement = xmlDocumentSoapMessage.CreateElement("mod:Language", "http://model.bxd.fi");
                // The language code is fixed for every request.
                languageElement.InnerText = "DK";
                XmlElement userAgentElement = xmlDocumentSoapMessage.CreateElement("mod:UserAgent", "http://model.bxd.fi");
                userAgentElement.InnerText = userAgentString;
                XmlElement receiverIdElement = xmlDocumentSoapMessage.CreateElement("mod:ReceiverId", "http://model.bxd.fi");
                // receiverIdString is copied as given into ReceiverId.
                receiverIdElement.InnerText = receiverIdString;

                // Add elements to header
                requestHeaderElement.AppendChild(senderElement);
                requestHeaderElement.AppendChild(requestidElement);
                requestHeaderElement.AppendChild(timestampRequestElement);
                requestHeaderElement.AppendChild(languageElement);
                requestHeaderElement.AppendChild(userAgentElement);
                requestHeaderElement.AppendChild(receiverIdElement);

                uploadFileElement.AppendChild(requestHeaderElement);

                // ApplicationRequest - base64 Encoded
                XmlElement applicationRequestElement = xmlDocumentSoapMessage.CreateElement("mod:ApplicationRequest", "http://model.bxd.fi");
                // The already base64-encoded, signed inner request becomes the text of
                // ApplicationRequest, so the envelope signature covers it as one string.
                applicationRequestElement.InnerText = base64EncodedAppRequest;

                uploadFileElement.AppendChild(applicationRequestElement);

                // Add command element to body
                body.AppendChild(uploadFileElement);

                SOAPMessage.AppendChild(body);

                xmlDocumentSoapMessage.AppendChild(SOAPMessage);
                 
                // Sign the soap message
                SignSoap(custCer, timestampId, ref xmlDocumentSoapMessage);
      
                return xmlDocumentSoapMessage;
            }
            catch (Exception) {
                // Any failure, including the coded exception from SignSoap, is replaced by the
                // generic SOAP generation code.
                throw new Exception(((int)ErrorEnums.GENERATESOAPREQUESTERROR).ToString());
            }
        }

        /// <summary>
        /// Make Application Request xml for SendFile to Nordea CorporateFileService.
        /// </summary>
        /// <param name="senderId"></param>
        /// <param name="custId"></param>
        /// <param name="contentXml"></param>
        /// <returns></returns>
        private string CreateSendFileAppRequest(string senderId, string custId, XmlDocument contentXml, string targetIdString, string fileTypeString)
        {
            try
            {
                XmlDocument xmlDocumentRequest1 = new XmlDocument();
                // Whitespace is preserved so the enveloped signature computed below covers the
                // document exactly as it will be serialized.
                xmlDocumentRequest1.PreserveWhitespace = true;
                // Application Request Node
                XmlElement XMLCreateFileApplicationRequest = xmlDocumentRequest1.CreateElement("ApplicationRequest", "http://bxd.fi/xmldata/");
                XMLCreateFileApplicationRequest.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance/");
                
                XmlElement customerIdElement = xmlDocumentRequest1.CreateElement("CustomerId", "http://bxd.fi/xmldata/");
                customerIdElement.InnerText = senderId;
                XmlElement timestampElement = xmlDocumentRequest1.CreateElement("Timestamp", "http://bxd.fi/xmldata/");
                timestampElement.InnerText = DateTime.UtcNow.ToString("O");
                XmlElement environmentElement = xmlDocumentRequest1.CreateElement("Environment", "http://bxd.fi/xmldata/");
                environmentElement.InnerText = environmentString;
                XmlElement softwareIdElement = xmlDocumentRequest1.CreateElement("SoftwareId", "http://bxd.fi/xmldata/");
                softwareIdElement.InnerText = userAgentString;
                XmlElement targetIdElement = xmlDocumentRequest1.CreateElement("TargetId", "http://bxd.fi/xmldata/");
                targetIdElement.InnerText = targetIdString;
                XmlElement commandElement = xmlDocumentRequest1.CreateElement("Command", "http://bxd.fi/xmldata/");
                commandElement.InnerText = "UploadFile";
                // Compression
                XmlElement compressionElement = xmlDocumentRequest1.CreateElement("Compression", "http://bxd.fi/xmldata/");
                compressionElement.InnerText = "true";
                XmlElement compressionMethodElement = xmlDocumentRequest1.CreateElement("CompressionMethod", "http://bxd.fi/xmldata/");
                compressionMethodElement.InnerText = "GZIP";
                // Content
                XmlElement contentElement = xmlDocumentRequest1.CreateElement("Content", "http://bxd.fi/xmldata/");
                // The content's OuterXml is UTF-8 encoded, GZip-compressed by Compress and
                // base64-encoded, matching the Compression and CompressionMethod elements above.
                contentElement.InnerText = System.Convert.ToBase64String(Compress(System.Text.Encoding.UTF8.GetBytes(contentXml.OuterXml))); // Compress and encode to base64 string
                // FileType
                XmlElement fileTypeElement = xmlDocumentRequest1.CreateElement("FileType", "http://bxd.fi/xmldata/");
                fileTypeElement.InnerText = fileTypeString;
                 
                // Create a Node of above Element
                XMLCreateFileApplicationRequest.AppendChild(customerIdElement);
                // The append order here, not the creation order above, fixes the element order
                // that is signed and sent.
                XMLCreateFileApplicationRequest.AppendChild(commandElement);
                XMLCreateFileApplicationRequest.AppendChild(timestampElement);
                XMLCreateFileApplicationRequest.AppendChild(environmentElement);
                XMLCreateFileApplicationRequest.AppendChild(targetIdElement);

                XMLCreateFileApplicationRequest.AppendChild(compressionElement);
                XMLCreateFileApplicationRequest.AppendChild(compressionMethodElement);
                XMLCreateFileApplicationRequest.AppendChild(softwareIdElement);
                XMLCreateFileApplicationRequest.AppendChild(fileTypeElement);
                XMLCreateFileApplicationRequest.AppendChild(contentElement);

                xmlDocumentRequest1.AppendChild(XMLCreateFileApplicationRequest);

                // Uri "" with the enveloped transform covers everything in the document except the
                // signature itself.
                SignApplicationRequest(custCer, ref xmlDocumentRequest1);               // Sign Application request xml

                // The signed request is turned into bytes with the system default code page and
                // then base64-encoded for the envelope.
                return System.Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(xmlDocumentRequest1.OuterXml));
            }
            catch (Exception) {
                // Any failure while building, compressing or signing surfaces only as this code;
                // the specific signing code is replaced.
                throw new Exception(((int)ErrorEnums.GENERATESENDFILEAPPLICATIONREQUEST).ToString());
            }
        }

        /// <summary>
        /// Make Application Request xml for GetFileList to Nordea CorporateFileService.
        /// </summary>
        /// <returns></returns>
        private string CreateGetFileListAppRequest(string custId,
                                                              string statusString,
                                                              string targetIdString,
                                                              string fileTypeString,
                                                              string startDateString = "",
                                                              string endDateString = "")
        {
            try
            {
                XmlDocument xmlDocumentRequest = new XmlDocument();
                // Application Request Node
                XmlElement XMLNewFileApplicationRequest = xmlDocumentRequest.CreateElement("ApplicationRequest", "http://bxd.fi/xmldata/");
                XmlElement customerIdElement = xmlDocumentRequest.CreateElement("CustomerId", "http://bxd.fi/xmldata/");
                customerIdElement.InnerText = custId;
                XmlElement timestampElement = xmlDocumentRequest.CreateElement("Timestamp", "http://bxd.fi/xmldata/");
                timestampElement.InnerText = DateTime.UtcNow.ToString("O");
                XmlElement environmentElement = xmlDocumentRequest.CreateElement("Environment", "http://bxd.fi/xmldata/");
                environmentElement.InnerText = environmentString;
                XmlElement softwareIdElement = xmlDocumentRequest.CreateElement("SoftwareId", "http://bxd.fi/xmldata/");
                softwareIdElement.InnerText = userAgentString;
                XmlElement commandElement = xmlDocumentRequest.CreateElement("Command", "http://bxd.fi/xmldata/");
                // The list command carries no file references, only the filters below.
                commandElement.InnerText = "DownloadFileList";

                //Status
                XmlElement statusElement = xmlDocumentRequest.CreateElement("Status", "http://bxd.fi/xmldata/");
                statusElement.InnerText = statusString;
                //TargetId
                XmlElement targetIdElement = xmlDocumentRequest.CreateElement("TargetId", "http://bxd.fi/xmldata/");
                targetIdElement.InnerText = targetIdString;
                //FileType
                XmlElement fileTypeElement = xmlDocumentRequest.CreateElement("FileType", "http://bxd.fi/xmldata/");
                fileTypeElement.InnerText = fileTypeString;
                //Content
                XmlElement contentElement = xmlDocumentRequest.CreateElement("Content", "http://bxd.fi/xmldata/");

                // Create a Node of above Element
                XMLNewFileApplicationRequest.AppendChild(customerIdElement);
                XMLNewFileApplicationRequest.AppendChild(commandElement);
                XMLNewFileApplicationRequest.AppendChild(timestampElement);
                XMLNewFileApplicationRequest.AppendChild(statusElement);
                XMLNewFileApplicationRequest.AppendChild(environmentElement);
                XMLNewFileApplicationRequest.AppendChild(targetIdElement);
                XMLNewFileApplicationRequest.AppendChild(softwareIdElement);
                XMLNewFileApplicationRequest.AppendChild(fileTypeElement);

                // Start and end dates
                if (!string.IsNullOrEmpty(startDateString)) {
                    XmlElement startDateElement = xmlDocumentRequest.CreateElement("StartDate");
                    startDateElement.InnerText = startDateString;
                    XMLNewFileApplicationRequest.AppendChild(startDateElement);
                }

                if (!string.IsNullOrEmpty(endDateString)) {
                    XmlElement endDateElement = xmlDocumentRequest.CreateElement("EndDate");
                    endDateElement.InnerText = endDateString;
                    XMLNewFileApplicationRequest.AppendChild(endDateElement);
                }

                xmlDocumentRequest.AppendChild(XMLNewFileApplicationRequest);

                // The signature is appended last, after any date elements.
                SignApplicationRequest(custCer, ref xmlDocumentRequest);                // Sign Application request xml

                return System.Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(xmlDocumentRequest.OuterXml));
            }
            catch (Exception) {
                throw new Exception(((int)ErrorEnums.GENERATEGETFILELISTAPPLICATIONREQUEST).ToString());
            }
        }

        /// <summary>
        /// Make Application Request xml for GetUserInfo to Nordea CorporateFileService.
        /// </summary>
        /// <returns></returns>
        private string CreateGetUserInfoAppRequest(string custId, string targetIdString)
        {
            try
            {
                XmlDocument xmlDocumentRequest = new XmlDocument();

                // Application Request Node
                XmlElement XMLCreateFileApplicationRequest = xmlDocumentRequest.CreateElement("ApplicationRequest", "http://bxd.fi/xmldata/");
                XmlElement customerIdElement = xmlDocumentRequest.CreateElement("CustomerId", "http://bxd.fi/xmldata/");
                customerIdElement.InnerText = custId;
                XmlElement timestampElement = xmlDocumentRequest.CreateElement("Timestamp", "http://bxd.fi/xmldata/");
                timestampElement.InnerText = DateTime.UtcNow.ToString("O");
                XmlElement environmentElement = xmlDocumentRequest.CreateElement("Environment", "http://bxd.fi/xmldata/");
                environmentElement.InnerText = environmentString;
                XmlElement targetIdElement = xmlDocumentRequest.CreateElement("TargetId", "http://bxd.fi/xmldata/");
                targetIdElement.InnerText = targetIdString;
                XmlElement softwareIdElement = xmlDocumentRequest.CreateElement("SoftwareId", "http://bxd.fi/xmldata/");
                softwareIdElement.InnerText = userAgentString;
                XmlElement commandElement = xmlDocumentRequest.CreateElement("Command", "http://bxd.fi/xmldata/");
                commandElement.InnerText = "GetUserInfo";
                XmlElement txnSerialIdElement = xmlDocumentRequest.CreateElement("ExecutionSerial", "http://bxd.fi/xmldata/");        // Optional
                // The execution serial is always sent as "1".
                txnSerialIdElement.InnerText = "1";

                // Create a Node of above Element
                XMLCreateFileApplicationRequest.AppendChild(customerIdElement);
                XMLCreateFileApplicationRequest.AppendChild(commandElement);
                XMLCreateFileApplicationRequest.AppendChild(timestampElement);
                XMLCreateFileApplicationRequest.AppendChild(environmentElement);
                XMLCreateFileApplicationRequest.AppendChild(targetIdElement);
                XMLCreateFileApplicationRequest.AppendChild(txnSerialIdElement);
                XMLCreateFileApplicationRequest.AppendChild(softwareIdElement);

                xmlDocumentRequest.AppendChild(XMLCreateFileApplicationRequest);

                // The signature is appended after SoftwareId, as the last child of the root.
                SignApplicationRequest(custCer, ref xmlDocumentRequest);                // Sign Application request xml

                return System.Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(xmlDocumentRequest.OuterXml));
            }
            catch (Exception) {
                throw new Exception(((int)ErrorEnums.GENERATEGETUSERINFOAPPLICATIONREQUEST).ToString());
            }
        }

        /// <summary>
        /// Make Application Request xml for GetFile to Nordea CorporateFileService.
        /// </summary>
        /// <param name="custId"></param>
        /// <param name="statusString"></param>
        /// <param name="files"></param>
        /// <returns></returns>
        private string CreateGetFileAppRequest(string custId, string statusString, XmlDocument files, string targetIdString, string fileTypeString)
        {
            try
            {
                XmlDocument xmlDocumentRequest = new XmlDocument();

                // Application Request Node
                XmlElement XMLCreateFileApplicationRequest = xmlDocumentRequest.CreateElement("ApplicationRequest", "http://bxd.fi/xmldata/");
                XmlElement customerIdElement = xmlDocumentRequest.CreateElement("CustomerId", "http://bxd.fi/xmldata/");
                customerIdElement.InnerText = custId;
                XmlElement timestampElement = xmlDocumentRequest.CreateElement("Timestamp", "http://bxd.fi/xmldata/");
                timestampElement.InnerText = DateTime.UtcNow.ToString("O");
                XmlElement environmentElement = xmlDocumentRequest.CreateElement("Environment", "http://bxd.fi/xmldata/");
                environmentElement.InnerText = environmentString;
                XmlElement softwareIdElement = xmlDocumentRequest.CreateElement("SoftwareId", "http://bxd.fi/xmldata/");
                softwareIdElement.InnerText = userAgentString;
                XmlElement commandElement = xmlDocumentRequest.CreateElement("Command", "http://bxd.fi/xmldata/");
                commandElement.InnerText = "DownloadFile";
                XmlElement statusElement = xmlDocumentRequest.CreateElement("Status", "http://bxd.fi/xmldata/");
                statusElement.InnerText = statusString;

                XmlElement fileRefsElement = xmlDocumentRequest.CreateElement("FileReferences", "http://bxd.fi/xmldata/");
                // XPath without namespaces, so the caller's Files and File elements must be
                // unqualified. Each File's text becomes one FileReference, and an empty list gives
                // an empty FileReferences element.
                foreach (XmlNode fileRef in files.SelectNodes("//Files/File")) {
                    XmlElement fileRefElement = xmlDocumentRequest.CreateElement("FileReference", "http://bxd.fi/xmldata/");
                    fileRefElement.InnerText = fileRef.InnerText;
                    fileRefsElement.AppendChild(fileRefElement);
                }

                XmlElement targetIdElement = xmlDocumentRequest.CreateElement("TargetId", "http://bxd.fi/xmldata/");
                targetIdElement.InnerText = targetIdString;

                XmlElement fileTypeElement = xmlDocumentRequest.CreateElement("FileType", "http://bxd.fi/xmldata/");
                fileTypeElement.InnerText = fileTypeString;

                // Create a Node of above Element
                XMLCreateFileApplicationRequest.AppendChild(customerIdElement);
                XMLCreateFileApplicationRequest.AppendChild(commandElement);
                XMLCreateFileApplicationRequest.AppendChild(timestampElement);
                XMLCreateFileApplicationRequest.AppendChild(statusElement);
                XMLCreateFileApplicationRequest.AppendChild(environmentElement);
                // FileReferences sits between Environment and TargetId in the signed request.
                XMLCreateFileApplicationRequest.AppendChild(fileRefsElement);
                XMLCreateFileApplicationRequest.AppendChild(targetIdElement);
                XMLCreateFileApplicationRequest.AppendChild(softwareIdElement);
                XMLCreateFileApplicationRequest.AppendChild(fileTypeElement);

                xmlDocumentRequest.AppendChild(XMLCreateFileApplicationRequest);

                SignApplicationRequest(custCer, ref xmlDocumentRequest);                // Sign Application request xml

                return System.Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(xmlDocumentRequest.OuterXml));
            }
            catch (Exception) {
                throw new Exception(((int)ErrorEnums.GENERATEGETFILEAPPLICATIONREQUEST).ToString());
            }
        }

        /// <summary>
        /// Embedded form of the key XML: the certificate and its private key as base64 PFX, split
        /// into substring children of custcertificate, plus the password. The certificate's
        /// PrivateKey must be an RSA key.
        /// </summary>
        public XmlDocument BuildCertificateXml(X509Certificate2 certificate, string password)
        {
            XmlDocument xmlDocument = new XmlDocument();
            XmlElement certificateElement = xmlDocument.CreateElement("certificate");

            XmlElement customerCertificateElement = xmlDocument.CreateElement("custcertificate");
            XmlElement customerPasswordElement = xmlDocument.CreateElement("custcertificatepw");
            customerPasswordElement.InnerText = password;

            certificateElement.AppendChild(customerCertificateElement);
            certificateElement.AppendChild(customerPasswordElement);
            xmlDocument.AppendChild(certificateElement);

            // The private key is taken from the certificate via BouncyCastle's RSA conversion and
            // packed with it by CreatePfx, then chunked into the custcertificate element.
            InsertCertificateChildNodes(ref xmlDocument, ref customerCertificateElement, Convert.ToBase64String(CreatePfx(certificate, DotNetUtilities.GetRsaKeyPair((RSA)certificate.PrivateKey).Private)));

            return xmlDocument;
        }

        /// <summary>
        /// The certificate with its private key as a password-less PFX, written by BouncyCastle: Mono can't set
        /// X509Certificate2.PrivateKey, and its CopyWithPrivateKey and PFX export lose a key part that starts
        /// with a zero byte.
        /// </summary>
        private static byte[] CreatePfx(X509Certificate2 certificate, AsymmetricKeyParameter privateKey)
        {
            Pkcs12Store store = new Pkcs12StoreBuilder().Build();
            // One entry under the alias "key", with the certificate as its only chain element.
            store.SetKeyEntry("key", new AsymmetricKeyEntry(privateKey), new[] { new X509CertificateEntry(DotNetUtilities.FromX509Certificate(certificate)) });
            MemoryStream pfx = new MemoryStream();
            // Saved with an empty password, which is why every load of this output passes "".
            store.Save(pfx, new char[0], new SecureRandom());
            return pfx.ToArray();
        }

        /// <summary>
        /// The key container for a certificate put in CurrentUser\My: the one given, or on Mono, whose X509Store.Add
        /// keeps the certificate without its key, the user container Mono's store finds that certificate's key in,
        /// named by the hex hash of its to-be-signed part (with the hash of its signature algorithm).
        /// </summary>
        private static CspParameters StoreKeyContainer(X509Certificate2 certificate, CspParameters cspParameters)
        {
            // Off Mono, the caller's container settings are returned unchanged.
            if (Type.GetType("Mono.Runtime") == null) {
                return cspParameters;
            }
            // The hash name is the signature algorithm's friendly name without "RSA"; for example,
            // sha256RSA gives sha256, which HashAlgorithm.Create resolves.
            HashAlgorithm hash = HashAlgorithm.Create(certificate.SignatureAlgorithm.FriendlyName.Replace("RSA", ""));
            // The hash of the DER to-be-signed part, as hex without dashes; bytes 0A and 1B give
            // "0A1B".
            return new CspParameters() { KeyContainerName = BitConverter.ToString(hash.ComputeHash(DotNetUtilities.FromX509Certificate(certificate).GetTbsCertificate())).Replace("-", "") };
        }

        private void InsertCertificateChildNodes(ref XmlDocument certificateXml, ref XmlElement xmlElement, string certificateBase64)
        {
            // Splits the base64 into substring elements of at most 214 characters. A 500-character
            // string gives chunks of 214, 214 and 72, which GetCertificateChildNodes joins back in
            // order.
            int maxNumberOfChars = 214;
            // Existing content is cleared only when there is something to insert.
            // XmlElement.RemoveAll drops attributes as well as children.
            if (certificateBase64.Length > 0 && xmlElement.HasChildNodes) {
                xmlElement.RemoveAll();
            }
            while (certificateBase64.Length > 0) {
                xmlElement.AppendChild(CreateElement(certificateXml, "substring", certificateBase64.Substring(0, Math.Min(maxNumberOfChars, certificateBase64.Length))));
                // Remove takes the same count that Substring just copied, so the loop ends exactly
                // when the string is used up.
                certificateBase64 = certificateBase64.Remove(0, Math.Min(maxNumberOfChars, certificateBase64.Length));
            };
        }

        private XmlElement CreateElement(XmlDocument xmlDocument, string name, string value = null)
        {
            XmlElement xmlElement = xmlDocument.CreateElement(name);
            // Text is set only when a value is given; each substring chunk passed here is
            // non-empty.
            if (value != string.Empty) {
                xmlElement.InnerText = value;
            }
            return xmlElement;
        }

        private string GetCertificateChildNodes(XmlNode xmlNode)
        {
            string certificateBase64 = string.Empty;

            // Joins the text of every child in order, undoing the chunking done by
            // InsertCertificateChildNodes.
            for (int i = 0; i < xmlNode.ChildNodes.Count; i++) {
                certificateBase64 += xmlNode.ChildNodes[i].InnerText;
            }
            return certificateBase64;
        }

        private void AppendLog_NET(ref XmlDocument doc)
        {
            XmlElement logsRoot = doc.CreateElement("logs");
            var splitter = new string[] { "SPLITME" };
            // Splits on the marker and drops empty pieces. "A.SPLITMEB.SPLITME" gives "A." and
            // "B.", each becoming one log element.
            var logRows = log.ToString().Split(splitter, StringSplitOptions.RemoveEmptyEntries);
            foreach (var logRow in logRows) {
                XmlElement logrow = doc.CreateElement("log");
                logrow.InnerText = logRow;
                logsRoot.AppendChild(logrow);
            }
            // Needs a document element; the logs element becomes its last child.
            doc.DocumentElement.AppendChild(logsRoot);
        }

        private void AppendLog_COM(ref DOMDocument30 doc)
        {
            IXMLDOMElement logsRoot = doc.createElement("logs");
            var splitter = new string[] { "SPLITME" };
            var logRows = log.ToString().Split(splitter, StringSplitOptions.RemoveEmptyEntries);
            foreach (var logRow in logRows) {
                IXMLDOMElement logrow = doc.createElement("log");
                logrow.text = logRow;
                logsRoot.appendChild(logrow);
            }
            doc.documentElement.appendChild(logsRoot);
        }

        private XmlDocument CreateErrorMessage_NET(string message)
        {
            XmlDocument doc = new XmlDocument();
            // Builds <?xml version="1.0"
            // encoding="utf-8"?><error><message>text</message><logs>…</logs></error>.
            XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement root = doc.DocumentElement;
            // With no root yet the reference node is null, so InsertBefore appends the declaration
            // and it ends up first.
            doc.InsertBefore(xmldecl, root);
            XmlElement error = doc.CreateElement("error");
            XmlElement messNode = doc.CreateElement("message");
            XmlText messText = doc.CreateTextNode(message);
            messNode.AppendChild(messText);
            error.AppendChild(messNode);
            doc.AppendChild(error);

            AppendLog_NET(ref doc);

            return doc;
        }

        private DOMDocument30 CreateErrorMessage_COM(string message)
        {
            DOMDocument30 doc = new DOMDocument30();

            // MSXML represents the declaration as an xml processing instruction, appended before
            // the error root.
            IXMLDOMProcessingInstruction xmldecl = doc.createProcessingInstruction("xml", "version=\"1.0\"");
            doc.appendChild(xmldecl);

            IXMLDOMElement error = doc.createElement("error");
            IXMLDOMElement messNode = doc.createElement("message");
            messNode.appendChild(doc.createTextNode(message));
            error.appendChild(messNode);
            doc.appendChild(error);

            AppendLog_COM(ref doc);

            return doc;
        }

        /// <summary>
        /// GZip-compresses a whole buffer in memory; the output starts with the GZip header and
        /// ends with its footer.
        /// </summary>
        private byte[] Compress(byte[] bytData)
        {
            try
            {
                MemoryStream ms = new MemoryStream();
                GZipStream s = new GZipStream(ms, CompressionMode.Compress);

                s.Write(bytData, 0, bytData.Length);
                // Closing the GZip stream flushes the compressed tail and footer; ToArray still
                // works on the closed MemoryStream.
                s.Close();

                return ms.ToArray();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private byte[] DeCompress(byte[] bytInput)
        {
            try
            {
                // Create a stream and write the encoded bytes to it. 
                using (MemoryStream msDecompress = new MemoryStream(bytInput))
                {
                    using (GZipStream gzipStream = new GZipStream(msDecompress, CompressionMode.Decompress))
                    {
                        using (MemoryStream msOutPut = new MemoryStream())
                        {
                            // Copy the decompression stream into the output file. 
                            byte[] buffer = new byte[4096];
                            int c;
                            // Copies 4096-byte blocks until Read returns 0, so an input of any
                            // length is fully expanded.
                            while ((c = gzipStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                msOutPut.Write(buffer, 0, c);
                            }

                            return msOutPut.ToArray();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #region Sign
        /// <summary>
        /// Sign ApplicationRequest <-> Used for datafile encryption
        /// </summary>
        /// <param name="signCert"></param>
        /// <param name="toSign"></param>
        private void SignApplicationRequest(X509Certificate2 signCert, ref XmlDocument toSign)
        {
            try {
                // Exports the private key with all parameters as XML, which requires an exportable
                // key; the loaders in this class set X509KeyStorageFlags.Exportable.
                string rsaKey = signCert.PrivateKey.ToXmlString(true);

                // The key is copied into a temporary provider; with PersistKeyInCsp false, the
                // provider's container is not kept once the provider is released.
                RSACryptoServiceProvider RSAalg = new RSACryptoServiceProvider(new CspParameters(PROV_RSA_AES)) { PersistKeyInCsp = false };
                RSAalg.FromXmlString(rsaKey); // load in key from keyfile

                SignedXmlWithId signedXml = new SignedXmlWithId(toSign) { SigningKey = RSAalg };                 // set key to sign document with
                KeyInfo keyInfoFile = new KeyInfo();    // key info
                KeyInfoName keyInfoNameFile = new KeyInfoName();
                keyInfoNameFile.Value = signCert.FriendlyName;

                RSAKeyValue rsaKeyValue = new RSAKeyValue(RSAalg);
                KeyInfoX509Data keyinfodata = new KeyInfoX509Data(signCert);
                // KeyInfo carries the signing certificate plus its issuer name and serial number.
                keyinfodata.AddIssuerSerial(signCert.IssuerName.Name, signCert.SerialNumber);

                keyInfoFile.AddClause(keyinfodata);
                signedXml.KeyInfo = keyInfoFile;
                // Inclusive C14N, RSA-SHA1 and a SHA-1 digest for the application request
                // signature, unlike the SHA-256 set used in SignSoap.
                signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigCanonicalizationUrl;
                XmlDsigC14NTransform C14Ntransform = (XmlDsigC14NTransform)signedXml.SignedInfo.CanonicalizationMethodObject;
                signedXml.SignedInfo.SignatureMethod = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";

                Reference reference = new Reference();
                // An empty Uri refers to the whole document; the enveloped transform removes the
                // signature itself from what is digested.
                reference.Uri = "";

                XmlDsigEnvelopedSignatureTransform datatransform = new XmlDsigEnvelopedSignatureTransform();
                reference.AddTransform(datatransform);
                reference.DigestMethod = "http://www.w3.org/2000/09/xmldsig#sha1";
                
                signedXml.AddReference(reference);
                // Build the signature
                signedXml.ComputeSignature();

                XmlElement signature = signedXml.GetXml();
                // The signature is imported and appended as the root's last child; any later
                // change to the document would break the digest.
                toSign.DocumentElement.AppendChild(toSign.ImportNode(signature, true));
            } catch (Exception) {
                throw new Exception(((int)ErrorEnums.SIGNAPPLICATIONREQUESTERROR).ToString());
            }
        }

        /// <summary>
        /// Sign SOAP envelope to Nordea CorporateFileService.
        /// </summary>
        /// <param name="signCert"></param>
        /// <param name="toSignIdBody"></param>
        /// <param name="toSign"></param>
        private void SignSoap(X509Certificate2 signCert, string toSignIdBody, ref XmlDocument toSign)
        {
            try
            {
                // Add algorithms to signature, rsa-sha256
                System.Security.Cryptography.CryptoConfig.AddAlgorithm(typeof(System.Deployment.Internal.CodeSigning.RSAPKCS1SHA256SignatureDescription), "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");
                
                // As in SignApplicationRequest, the exportable private key is copied into a
                // temporary provider used only for this signature.
                string rsaKey = signCert.PrivateKey.ToXmlString(true);
                RSACryptoServiceProvider RSAalg = new RSACryptoServiceProvider(new CspParameters(PROV_RSA_AES)) { PersistKeyInCsp = false };
                RSAalg.FromXmlString(rsaKey); // load in key from keyfile

                // BinarySecurityToken element, part of header
                XmlElement binarySecurityToken = toSign.CreateElement("wsse:BinarySecurityToken", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
                binarySecurityToken.SetAttribute("EncodingType", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary");
                binarySecurityToken.SetAttribute("ValueType", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3");
                // certificate id
                binarySecurityToken.SetAttribute("wsu:Id", "CertId-" + signCert.SerialNumber);
                binarySecurityToken.SetAttribute("xmlns:wsu", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
                // Only the public certificate, DER-encoded, goes into the token; this is what the
                // receiver verifies against.
                binarySecurityToken.InnerText = System.Convert.ToBase64String(signCert.Export(X509ContentType.Cert));
                // The token is appended to the Security header before the Signature, which is
                // added after it at the end.
                toSign.DocumentElement.GetElementsByTagName("wsse:Security")[0].AppendChild(binarySecurityToken); // security token ready

                SignedXmlWithId signedXml = new SignedXmlWithId(toSign) { SigningKey = RSAalg }; // set key to sign document with
                signedXml.Signature.Id = "Signature-" + Guid.NewGuid().ToString();
                KeyInfo keyInfoSecurityToken = new KeyInfo();    // key info
                keyInfoSecurityToken.Id = "KeyId-" + Guid.NewGuid().ToString();
                XmlElement strElementContent = toSign.CreateElement("wsse:SecurityTokenReference", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
                strElementContent.SetAttribute("xmlns:wsu", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
                // STR id
                strElementContent.SetAttribute("Id", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd", "STRId" + Guid.NewGuid().ToString());

                XmlElement reference = toSign.CreateElement("wsse:Reference", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");

                // The "#CertId-" reference must match the token's wsu:Id exactly, so both are
                // built from the same serial number.
                reference.SetAttribute("URI", "#CertId-" + signCert.SerialNumber); // binarysecuritytoken certificate id
                reference.SetAttribute("ValueType", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3");
                strElementContent.AppendChild(reference);

                KeyInfoNode keyInfoStrContent = new KeyInfoNode();
                keyInfoStrContent.LoadXml(strElementContent);
                keyInfoSecurityToken.AddClause(keyInfoStrContent);

                signedXml.KeyInfo = keyInfoSecurityToken;

                // Exclusive C14N is used for SignedInfo and for the Body reference, with
                // RSA-SHA256 and a SHA-256 digest.
                signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
                XmlDsigExcC14NTransform cant = (XmlDsigExcC14NTransform)signedXml.SignedInfo.CanonicalizationMethodObject;
                signedXml.SignedInfo.SignatureMethod = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";

                Reference reference2 = new Reference();
                // Only the Body, found by its wsu:Id, is covered by the signature; the Timestamp
                // and the token are not.
                reference2.Uri = "#" + toSignIdBody;
                XmlDsigExcC14NTransform envspTransform = new XmlDsigExcC14NTransform();
                reference2.AddTransform(envspTransform);
                reference2.DigestMethod = "http://www.w3.org/2001/04/xmlenc#sha256";

                signedXml.AddReference(reference2);
                // Compute the signature.
                signedXml.ComputeSignature();
                signedXml.CheckSignature(signCert, true);

                XmlElement signature = signedXml.GetXml();
                // Gives every element of the signature the ds prefix, except the wsse elements of
                // the SecurityTokenReference.
                SetPrefix("ds", signature);     // solves all problems with ds-prefix
                // Changing the prefix changes the canonical form of SignedInfo, so the earlier
                // SignatureValue no longer fits it. The prefixed element is loaded back and signed
                // again, and ReplaceSignature writes the new value into the prefixed
                // SignatureValue.
                signedXml.LoadXml(signature);
                signedXml.SignedInfo.References.Clear();
                signedXml.ComputeSignature();
                string signatureValue = System.Convert.ToBase64String(signedXml.SignatureValue);
                ReplaceSignature(signature, signatureValue);

                // The final signature goes into the Security header after the BinarySecurityToken.
                toSign.DocumentElement.GetElementsByTagName("wsse:Security")[0].AppendChild(toSign.ImportNode(signature, true));
            }
            catch (Exception)
            {
                // Any failure here surfaces as the SOAP signing code, which CreateSOAPMessage in
                // turn replaces with its own code.
                throw new Exception(((int)ErrorEnums.SIGNSOAPREQUESTERROR).ToString());
            }
        }

        // Sets prefix on xml string
        private static void SetPrefix(string prefix, XmlNode node)
        {
            // Walks the whole subtree. Nodes already prefixed wsse keep their prefix; every other
            // node gets the given one, which changes only the prefix, not the namespace.
            if (!node.Prefix.Equals("wsse"))
            {
                node.Prefix = prefix;
            }
            foreach (XmlNode child in node.ChildNodes)
                SetPrefix(prefix, child);
        }

        private static void ReplaceSignature(XmlElement signature, string newValue)
        {
            if (signature == null)
                throw new ArgumentNullException("signature");
            if (signature.OwnerDocument == null)
                throw new ArgumentException("No owner document", "signature");

            var nsManager = new XmlNamespaceManager(signature.OwnerDocument.NameTable);
            nsManager.AddNamespace("ds", SignedXml.XmlDsigNamespaceUrl);
            // Looks up the direct SignatureValue child in the dsig namespace. The ds prefix is
            // bound locally for the query, so it matches whatever prefix the element carries.
            var newXmlSignature = signature.SelectSingleNode("ds:SignatureValue", nsManager);

            // A signature without SignatureValue ends here with an exception, which SignSoap
            // converts to its signing error code.
            if (newXmlSignature == null)
                throw new Exception("Signature does not contain 'ds:SignatureValue'");

            // Base64 text contains no markup characters, so setting InnerXml leaves a single text
            // node with the new value.
            newXmlSignature.InnerXml = newValue;
        }

        /// <summary>
        /// A SignedXml that also finds reference targets by wsu:Id, and that can sign with a prefix
        /// applied to a copy of SignedInfo before canonicalization.
        /// </summary>
        private class SignedXmlWithId : SignedXml
        {
            public SignedXmlWithId(XmlDocument xml) : base(xml)
            {
            }

            public SignedXmlWithId(XmlElement xmlElement) : base(xmlElement)
            {
            }

            public SignedXmlWithId()
            {
            }

            public override XmlElement GetIdElement(XmlDocument doc, string id)
            {
                // Nordea handles both Id and wsu:Id

                XmlElement elem = base.GetIdElement(doc, id);

                // The base lookup matches only Id, id or ID attributes without a namespace. When
                // it finds nothing, the first element whose wsu-namespaced Id equals the value is
                // used, such as the Body from CreateSOAPMessage.
                if (elem == null) {
                    XmlNamespaceManager nsManager = new XmlNamespaceManager(doc.NameTable);
                    nsManager.AddNamespace("wsu", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
                    elem = doc.SelectSingleNode("//*[@wsu:Id=\"" + id + "\"]", nsManager) as XmlElement;
                }

                return elem;
            }

            /// <summary>
            /// Mirrors SignedXml.ComputeSignature, but canonicalizes SignedInfo with the given
            /// prefix set on its descendants.
            /// </summary>
            public void ComputeSignature(string prefix)
            {
                // Digests the references through the base class's non-public method, reached by
                // reflection below.
                BuildDigestedReferences();
                AsymmetricAlgorithm key = SigningKey;
                if (key == null)
                {
                    throw new CryptographicException("Cryptography_Xml_LoadKeyFailed");
                }

                // Without an explicit method, a DSA key gets the DSA URL and an RSA key gets
                // RSA-SHA1; any other key type throws.
                if (SignedInfo.SignatureMethod == null)
                {
                    if (key is DSA)
                    {
                        SignedInfo.SignatureMethod = XmlDsigDSAUrl;
                    }
                    else if (key is RSA)
                    {
                        if (SignedInfo.SignatureMethod == null)
                        {
                            SignedInfo.SignatureMethod = XmlDsigRSASHA1Url;
                        }
                    }
                    else
                    {
                        throw new CryptographicException("Cryptography_Xml_CreatedKeyFailed");
                    }
                }

                // See if there is a signature description class defined in the Config file

                var signatureDescriptionObject = CryptoConfig.CreateFromName(SignedInfo.SignatureMethod);
                if (signatureDescriptionObject == null)
                    throw new CryptographicException("Cryptography_Xml_SignatureDescriptionNotCreated");

                var signatureDescription = (SignatureDescription)signatureDescriptionObject;

                // Let's see if the key corresponds with the SignatureMethod
                var hashAlgorithm = signatureDescription.CreateDigest();
                if (hashAlgorithm == null)
                    throw new CryptographicException("Cryptography_Xml_CreateHashAlgorithmFailed");

                // hashval is not used directly. Computing the digest leaves the hash object
                // finalized, and CreateSignature reads the value from that object.
                var hashval = GetC14NDigest(hashAlgorithm, prefix);

                var asymmetricSignatureFormatter = signatureDescription.CreateFormatter(key);
                // m_signature is the protected Signature field of SignedXml, so the value lands
                // where GetXml and SignatureValue read it.
                m_signature.SignatureValue = asymmetricSignatureFormatter.CreateSignature(hashAlgorithm);
            }

            public XmlElement GetXml(string prefix)
            {
                // Builds the signature XML as usual, then sets the prefix on the descendants of
                // the returned element.
                XmlElement element = base.GetXml();
                SetPrefix(prefix, element);
                return element;
            }

            private void BuildDigestedReferences()
            {
                // Reflection on SignedXml's non-public BuildDigestedReferences. If the runtime has
                // no such method, GetMethod returns null and Invoke throws a
                // NullReferenceException.
                typeof(SignedXml)
                    .GetMethod("BuildDigestedReferences", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(this, new object[] { });
            }

            private byte[] GetC14NDigest(HashAlgorithm hash, string prefix)
            {
                // SignedInfo is copied into a fresh whitespace-preserving document, so the prefix
                // change touches only the copy, which is then canonicalized and digested.
                XmlDocument document = new XmlDocument();
                document.PreserveWhitespace = true;
                XmlElement xmlElement = SignedInfo.GetXml();
                document.AppendChild(document.ImportNode(xmlElement, true));
                Transform canonicalizationMethodObject = SignedInfo.CanonicalizationMethodObject;
                SetPrefix(prefix, document.DocumentElement);
                canonicalizationMethodObject.LoadInput(document);
                return canonicalizationMethodObject.GetDigestedOutput(hash);
            }

            /// <summary>
            /// Unlike the outer SetPrefix, this one leaves the node passed in unchanged and gives
            /// every descendant the prefix, with no wsse exception. Inside this class it hides the
            /// outer method, so GetXml(prefix) uses it.
            /// </summary>
            private void SetPrefix(string prefix, XmlNode node)
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    SetPrefix(prefix, child);
                    child.Prefix = prefix;
                }
            }
        }
        #endregion
    }
}
