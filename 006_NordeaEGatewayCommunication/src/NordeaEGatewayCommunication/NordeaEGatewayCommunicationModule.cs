using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;
using System.Xml.Serialization;
using System.IO.Compression;
using System.Runtime.InteropServices;
using MSXML2;

using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Prng;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Math;

using System.Configuration.Install;

namespace NordeaEGatewayCommunication
{
    /// <summary>
    /// The fixed Guid is the COM class id, so changing it breaks existing registrations; with
    /// ClassInterfaceType.None, COM clients reach the class only through INordeaCommunication, so a
    /// public method must be on that interface to be callable from COM.
    /// </summary>
    [Guid("8ABEE1C2-F6F4-41C7-8784-2FF390F6F25B"), ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    public class NordeaEGatewayCommunicationModule : INordeaCommunication
    {
        /// <summary>
        /// Operation element names that CreateSOAPMessage puts after the "cor:" prefix;
        /// uploadFileCommandType, for example, gives a &lt;cor:uploadFilein&gt; element in the SOAP
        /// body.
        /// </summary>
        const string downloadFileCommandType = "downloadFilein";
        const string downloadFileListCommandType = "downloadFileListin";
        const string uploadFileCommandType = "uploadFilein";
        const string userInfoCommandType = "getUserInfoin";
        const string getCertificateCommandType = "getCertificatein";

        /// <summary>
        /// Sent both as mod:UserAgent in every file-service SOAP header and as SoftwareId in every
        /// file-service application request.
        /// </summary>
        const string userAgentString = "Dalrodex_Software_EGateWay_Communication";
        
        /// <summary>
        /// The customer certificate with its private key. GetCustomerCertificateCer, GetCertificate
        /// and RenewCertificate set it; the expiry check and both signing methods read it, so it
        /// must be loaded before any request is built.
        /// </summary>
        X509Certificate2 custCer;
        /// <summary>
        /// wsUrl serves the file operations and wsCertificateUrl the certificate issue and renewal
        /// calls; the constructors fix both.
        /// </summary>
        Uri wsUrl;
        Uri wsCertificateUrl;

        /// <summary>
        /// Written into the Environment element of every application request, file service and
        /// certificate service alike.
        /// </summary>
        string environmentString;

        /// <summary>
        /// Collects timestamped entries, each ending in ".SPLITME", across every call on this
        /// instance. No method of this class clears it, so each returned document carries the whole
        /// history so far.
        /// </summary>
        StringBuilder log;

        // BouncyCastle 
        AsymmetricCipherKeyPair cerKp;

        /// <summary>
        /// Chooses the key XML form for the instance. True keeps the whole certificate as a
        /// password-less PFX in base64 chunks inside custcertificate; false keeps only its serial
        /// number and finds the certificate in the CurrentUser\My store.
        /// </summary>
        bool isThreeSixtyFive;

        /// <summary>
        /// Production endpoints with the serial-number form of key XML.
        /// </summary>
        public NordeaEGatewayCommunicationModule()
        {
            wsUrl = new Uri("https://filetransfer.nordea.com/services/CorporateFileService");
            wsCertificateUrl = new Uri("https://filetransfer.nordea.com/services/CertificateService");
            environmentString = "PRODUCTION";
            isThreeSixtyFive = false;
            log = new StringBuilder();
        }

        /// <summary>
        /// Same endpoints as the parameterless constructor; the flag picks the key XML form used by
        /// every later call on this instance.
        /// </summary>
        public NordeaEGatewayCommunicationModule(bool isThreeSixtyFive)
        {
            wsUrl = new Uri("https://filetransfer.nordea.com/services/CorporateFileService");
            wsCertificateUrl = new Uri("https://filetransfer.nordea.com/services/CertificateService");
            environmentString = "PRODUCTION";
            this.isThreeSixtyFive = isThreeSixtyFive;
            log = new StringBuilder();
        }

        /// <summary>
        /// Parses the text content of a node as a new XML document, such as the text of one
        /// &lt;File&gt; element in the result of GetFiles_COM, which holds a whole XML file as
        /// escaped text.
        /// </summary>
        public MSXML2.DOMDocument30 GetDocumentFromNode(MSXML2.IXMLDOMNode node)
        {
            MSXML2.DOMDocument30 response = new MSXML2.DOMDocument30();
            response.loadXML(node.text);

            return response;
        }

        /// <summary>
        /// Loads the certificate named by keyXml into custCer (a lasting side effect) and returns
        /// true when it expires within 30 days. With NotAfter 20 days away, now plus 30 days is
        /// later than NotAfter, so it returns true; with 40 days away it returns false. Unlike the
        /// file operations, it does not renew.
        /// </summary>
        public bool CheckCertificateExpiration_COM(MSXML2.DOMDocument30 keyXml)
        {
            XmlDocument keyXmlNet = new XmlDocument();
            keyXmlNet.LoadXml(keyXml.xml);
            GetCustomerCertificateCer(keyXmlNet);

            if (DateTime.UtcNow.AddDays(30) > custCer.NotAfter.ToUniversalTime())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same 30-day test on whatever custCer holds now; every caller runs
        /// GetCustomerCertificateCer just before it.
        /// </summary>
        private bool CheckCertificateExpiration()
        {
            if (DateTime.UtcNow.AddDays(30) > custCer.NotAfter.ToUniversalTime())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uploads content as a gzipped, signed UploadFile request. When renewal runs, keyXml is
        /// replaced by the new key XML, so the caller must keep the updated value for later calls;
        /// RenewCertificate reports failure as an &lt;error&gt; document rather than throwing, and
        /// that document is then what keyXml holds. Returns the verified application response
        /// without its signature and with the log appended, or an &lt;error&gt; document.
        /// </summary>
        public XmlDocument SendFile_NET(ref XmlDocument keyXml, string custId, XmlDocument content, string targetId, string fileTypeString, string receiverIdString)
        {
            try
            {
                // Fills custCer; the expiry check, renewal and both signatures below depend on it.
                GetCustomerCertificateCer(keyXml);

                if (CheckCertificateExpiration())
                {
                    // The certificate's simple name (its CN when present) becomes the holder name
                    // in the renewal's PKCS#10 subject.
                    string customerIdNS = custCer.GetNameInfo(X509NameType.SimpleName, false);
                    // The stored password goes to RenewCertificate, which uses it to load the new
                    // certificate and writes it unchanged into the new key XML.
                    string custCertPw = keyXml.SelectSingleNode("//custcertificatepw").InnerText;
                    // Takes the two characters after the last "C=" in the subject name; a subject
                    // such as "CN=Holder, C=FI" gives "FI".
                    string countryCode = custCer.SubjectName.Name.Substring(custCer.SubjectName.Name.LastIndexOf("C=") + 2, 2);

                    // Renewal replaces custCer with the new certificate, so the requests built
                    // below are signed with the new key rather than the expiring one.
                    keyXml = RenewCertificate(custId, customerIdNS, custCertPw, countryCode);
                }
                
                // The inner request is built and signed first because the SOAP signature made in
                // CreateSOAPMessage covers the body that embeds it.
                string sendFileAppRequest = CreateSendFileAppRequest(custId, content, targetId, fileTypeString);

                XmlDocument soapMessage = CreateSOAPMessage(uploadFileCommandType, custId, receiverIdString, sendFileAppRequest);

                HttpWebRequest req = (HttpWebRequest) WebRequest.Create(wsUrl);
                // HttpWebRequest.Timeout is in milliseconds, so this allows 200 seconds.
                req.Timeout = 200000;

                req.Method = "POST";
                req.ContentType = "text/xml; charset=utf-8";
                req.Headers.Add("SOAPAction", "uploadFile");
                StreamWriter stmw = new StreamWriter(req.GetRequestStream(), Encoding.Default);
                stmw.Write(soapMessage.OuterXml);
                stmw.Flush();
                // Closing the writer also closes the request stream, which has to happen before
                // GetResponse sends the request.
                stmw.Close();
                
                // The ".SPLITME" ending lets AppendLog cut the log at "SPLITME"; each <log>
                // element keeps the trailing dot.
                log.Append("Sending file: " + DateTime.Now.ToString() + ".SPLITME");

                // An HTTP error status makes GetResponse throw a WebException, which the catch at
                // the end turns into an <error> document.
                WebResponse response = req.GetResponse();

                log.Append("Sending file done: " + DateTime.Now.ToString() + ".SPLITME");

                XmlDocument doc = new XmlDocument();
                // Whitespace has to stay exactly as received; otherwise the canonical form of the
                // signed body changes and the signature check fails.
                doc.PreserveWhitespace = true;
                doc.Load(response.GetResponseStream());

                response.Close();

                // Returns false for a broken chain or bad signature, but throws when the token or
                // signature cannot be read; the catch then reports that exception's message, which
                // is the CHECKSOAPSIGNATUREERROR number.
                bool sigOk = CheckSignatureSOAPResponse(doc);
                
                if (sigOk)
                {
                    // check applicaiton response
                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                    // These prefixes exist only for the XPath queries below; they must match the
                    // namespace URIs in the response, whatever prefixes the service writes.
                    nsmgr.AddNamespace("mod", "http://model.bxd.fi");
                    nsmgr.AddNamespace("", "http://www.w3.org/2000/09/xmldsig#");
                    nsmgr.AddNamespace("c2b", "http://bxd.fi/xmldata/");

                    // get application response
                    XmlNode appResponseNode = doc.SelectSingleNode("//mod:ApplicationResponse", nsmgr);
                    // The application response is base64 text inside the SOAP body; its bytes are
                    // read as text with Encoding.Default before parsing.
                    string decodedAppResponse = Encoding.Default.GetString(Convert.FromBase64String(appResponseNode.InnerText));
                    XmlDocument appResponseDoc = new XmlDocument();
                    appResponseDoc.LoadXml(decodedAppResponse);

                    // check response code
                    XmlNode responseCode = appResponseDoc.SelectSingleNode("//c2b:ResponseCode", nsmgr);
                    // "00" is the only success code; any other code is handed back as the error
                    // message text.
                    if (responseCode.InnerText.Equals("00", StringComparison.OrdinalIgnoreCase))
                    {
                        // Removes the first element named Signature so the caller gets only the
                        // data. If there is none, [0] is null, and the resulting exception ends as
                        // an <error> document.
                        XmlNode sigNode = appResponseDoc.GetElementsByTagName("Signature")[0];
                        sigNode.ParentNode.RemoveChild(sigNode);

                        // Adds a <logs> element as the last child of the response's root.
                        AppendLog_NET(ref appResponseDoc);

                        return appResponseDoc;
                    }
                    else
                    {
                        return CreateErrorMessage_NET(responseCode.InnerText);
                    }
                }
                else
                {
                    // A failed check is reported with the same CHECKSOAPSIGNATUREERROR number as a
                    // check that throws.
                    return CreateErrorMessage_NET(((int)EGateWayTest.ErrorEnums.CHECKSOAPSIGNATUREERROR).ToString());
                }
            }
            catch (Exception ex)
            {
                // Any other failure ends here with its message as the error text, including the
                // ErrorEnums numbers thrown by the request builders and signing code.
                return CreateErrorMessage_NET(ex.Message);
            }
        }

        /// <summary>
        /// COM form of SendFile_NET. It moves keyXml and content from MSXML to XmlDocument through
        /// their xml text, runs the same exchange, and converts the result back; a renewed key XML
        /// reaches the caller through the ref parameter.
        /// </summary>
        public DOMDocument30 SendFile_COM(ref DOMDocument30 keyXml, string custId, DOMDocument30 content, string targetId, string fileTypeString, string receiverIdString)
        {
            try
            {
                XmlDocument keyXmlNET = new XmlDocument();
                // The MSXML document's serialized text is reparsed so the shared .NET helpers can
                // read it.
                keyXmlNET.LoadXml(keyXml.xml);

                GetCustomerCertificateCer(keyXmlNET);

                if (CheckCertificateExpiration())
                {
                    string customerIdNS = custCer.GetNameInfo(X509NameType.SimpleName, false);
                    string custCertPw = keyXmlNET.SelectSingleNode("//custcertificatepw").InnerText;
                    string countryCode = custCer.SubjectName.Name.Substring(custCer.SubjectName.Name.LastIndexOf("C=") + 2, 2);

                    keyXmlNET = RenewCertificate(custId, customerIdNS, custCertPw, countryCode);

                    // A new DOMDocument30 is assigned to the ref parameter so the COM caller
                    // receives the renewed key XML.
                    keyXml = new DOMDocument30();
                    keyXml.loadXML(keyXmlNET.OuterXml);
                }

                XmlDocument contentXMLNET = new XmlDocument();
                // The OuterXml of this reparsed copy is what CreateSendFileAppRequest compresses
                // and uploads.
                contentXMLNET.LoadXml(content.xml);
                string sendFileAppRequest = CreateSendFileAppRequest(custId, contentXMLNET, targetId, fileTypeString);

                XmlDocument soapMessage = CreateSOAPMessage(uploadFileCommandType, custId, receiverIdString, sendFileAppRequest);

                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(wsUrl);
                req.Timeout = 200000;

                req.Method = "POST";
                req.ContentType = "text/xml; charset=utf-8";
                req.Headers.Add("SOAPAction", "uploadFile");
                StreamWriter stmw = new StreamWriter(req.GetRequestStream(), Encoding.Default);
                stmw.Write(soapMessage.OuterXml);
                stmw.Flush();
                stmw.Close();

                log.Append("Sending file: " + DateTime.Now.ToString() + ".SPLITME");

                WebResponse response = req.GetResponse();

                log.Append("Sending file done: " + DateTime.Now.ToString() + ".SPLITME");

                XmlDocument doc = new XmlDocument();
                doc.PreserveWhitespace = true;
                doc.Load(response.GetResponseStream());

                response.Close();

                // Verification and response handling match SendFile_NET, but errors come back as
                // MSXML documents.
                bool sigOk = CheckSignatureSOAPResponse(doc);

                if (sigOk)
                {
                    // check applicaiton response
                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                    nsmgr.AddNamespace("mod", "http://model.bxd.fi");
                    nsmgr.AddNamespace("", "http://www.w3.org/2000/09/xmldsig#");
                    nsmgr.AddNamespace("c2b", "http://bxd.fi/xmldata/");

                    // get application response
                    XmlNode appResponseNode = doc.SelectSingleNode("//mod:ApplicationResponse", nsmgr);
                    string decodedAppResponse = Encoding.Default.GetString(Convert.FromBase64String(appResponseNode.InnerText));
                    XmlDocument appResponseDoc = new XmlDocument();
                    appResponseDoc.LoadXml(decodedAppResponse);

                    // check response code
                    XmlNode responseCode = appResponseDoc.SelectSingleNode("//c2b:ResponseCode", nsmgr);
                    if (responseCode.InnerText.Equals("00", StringComparison.OrdinalIgnoreCase))
                    {
                        XmlNode sigNode = appResponseDoc.GetElementsByTagName("Signature")[0];
                        // The response signature is dropped before conversion, as in the .NET
                        // form.
                        sigNode.ParentNode.RemoveChild(sigNode);

                        AppendLog_NET(ref appResponseDoc);

                        // Converting through OuterXml gives the COM caller an MSXML copy with the
                        // logs already included.
                        DOMDocument30 comResponse = new DOMDocument30();
                        comResponse.loadXML(appResponseDoc.OuterXml);
                        return comResponse;
                    }
                    else
                    {
                        return CreateErrorMessage_COM(responseCode.InnerText);
                    }
                }
                else
                {
                    return CreateErrorMessage_COM(((int)EGateWayTest.ErrorEnums.CHECKSOAPSIGNATUREERROR).ToString());
                }
            }
            catch (Exception ex)
            {
                return CreateErrorMessage_COM(ex.Message);
            }
        }

        /// <summary>
        /// Requests the list of files matching the status, target and file type filters through
        /// DownloadFileList; certificate handling, verification and error reporting follow
        /// SendFile_NET. The caller gets the whole verified application response, without its
        /// signature, plus the log.
        /// </summary>
        public XmlDocument GetFileList_NET(ref XmlDocument keyXml, string custId, string statusString, string targetId, string fileTypeString, string receiverIdString)
        {
            try
            {
                GetCustomerCertificateCer(keyXml);

                if (CheckCertificateExpiration())
                {
                    string customerIdNS = custCer.GetNameInfo(X509NameType.SimpleName, false);
                    string custCertPw = keyXml.SelectSingleNode("//custcertificatepw").InnerText;
                    string countryCode = custCer.SubjectName.Name.Substring(custCer.SubjectName.Name.LastIndexOf("C=") + 2, 2);

                    keyXml = RenewCertificate(custId, customerIdNS, custCertPw, countryCode);

                }

                // No start or end date is passed, so the optional StartDate and EndDate elements
                // are left out of this request.
                string getFileListAppRequest = CreateGetFileListAppRequest(custId, statusString, targetId, fileTypeString);

                XmlDocument soapMessage = CreateSOAPMessage(downloadFileListCommandType, custId, receiverIdString, getFileListAppRequest);

                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(wsUrl);
                req.Timeout = 200000;

                req.Method = "POST";
                req.ContentType = "text/xml; charset=utf-8";
                // The SOAPAction names the downloadFileList operation, matching the
                // downloadFileListin element in the body.
                req.Headers.Add("SOAPAction", "downloadFileList");
                StreamWriter stmw = new StreamWriter(req.GetRequestStream(), Encoding.Default);
                stmw.Write(soapMessage.OuterXml);
                stmw.Flush();
                stmw.Close();

                log.Append("Getting filelist: " + DateTime.Now.ToString() + ".SPLITME");

                // Everything from here to the response code check is the same verification
                // sequence as in SendFile_NET.
                WebResponse response = req.GetResponse();

                log.Append("Getting filelist done: " + DateTime.Now.ToString() + ".SPLITME");

                XmlDocument doc = new XmlDocument();
                doc.PreserveWhitespace = true;
                doc.Load(response.GetResponseStream());
                
                response.Close();

                bool sigOk = CheckSignatureSOAPResponse(doc);

                if (sigOk)
                {
                    // check applicaiton response
                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                    nsmgr.AddNamespace("mod", "http://model.bxd.fi");
                    nsmgr.AddNamespace("", "http://www.w3.org/2000/09/xmldsig#");
                    nsmgr.AddNamespace("c2b", "http://bxd.fi/xmldata/");

                    // get application response
                    XmlNode appResponseNode = doc.SelectSingleNode("//mod:ApplicationResponse", nsmgr);
                    string decodedAppResponse = Encoding.Default.GetString(Convert.FromBase64String(appResponseNode.InnerText));
                    XmlDocument appResponseDoc = new XmlDocument();
                    appResponseDoc.LoadXml(decodedAppResponse);

                    // check response code
                    XmlNode responseCode = appResponseDoc.SelectSingleNode("//c2b:ResponseCode", nsmgr);
                    // On "00" the full application response, not one part of it, is returned.
                    if (responseCode.InnerText.Equals("00", StringComparison.OrdinalIgnoreCase))
                    {
                        XmlNode sigNode = appResponseDoc.GetElementsByTagName("Signature")[0];
                        sigNode.ParentNode.RemoveChild(sigNode);

                        AppendLog_NET(ref appResponseDoc);

                        return appResponseDoc;
                    }
                    else
                    {
                        return CreateErrorMessage_NET(responseCode.InnerText);
                    }
                }
                else
                {
                    return CreateErrorMessage_NET(((int)EGateWayTest.ErrorEnums.CHECKSOAPSIGNATUREERROR).ToString());
                }
            }
            catch (Exception ex)
            {
                return CreateErrorMessage_NET(ex.Message);
            }
        }

        /// <summary>
        /// COM form of GetFileList_NET: the same list request, with MSXML conversions of the key
        /// XML and of the result.
        /// </summary>
        public DOMDocument30 GetFileList_COM(ref DOMDocument30 keyXml, string custId, string statusString, string targetId, string fileTypeString, string receiverIdString)
        {
            try
            {
                XmlDocument keyXmlNET = new XmlDocument();
                keyXmlNET.LoadXml(keyXml.xml);

                GetCustomerCertificateCer(keyXmlNET);

                if (CheckCertificateExpiration())
                {
                    string customerIdNS = custCer.GetNameInfo(X509NameType.SimpleName, false);
                    string custCertPw = keyXmlNET.SelectSingleNode("//custcertificatepw").InnerText;
                    string countryCode = custCer.SubjectName.Name.Substring(custCer.SubjectName.Name.LastIndexOf("C=") + 2, 2);

                    keyXmlNET = RenewCertificate(custId, customerIdNS, custCertPw, countryCode);

                    keyXml = new DOMDocument30();
                    // Renewed key XML handed back to the COM caller through the ref parameter.
                    keyXml.loadXML(keyXmlNET.OuterXml);
                }

                string getFileListAppRequest = CreateGetFileListAppRequest(custId, statusString, targetId, fileTypeString);

                XmlDocument soapMessage = CreateSOAPMessage(downloadFileListCommandType, custId, receiverIdString, getFileListAppRequest);

                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(wsUrl);
                req.Timeout = 200000;

                req.Method = "POST";
                req.ContentType = "text/xml; charset=utf-8";
                req.Headers.Add("SOAPAction", "downloadFileList");
                StreamWriter stmw = new StreamWriter(req.GetRequestStream(), Encoding.Default);
                stmw.Write(soapMessage.OuterXml);
                stmw.Flush();
                stmw.Close();

                log.Append("Getting filelist: " + DateTime.Now.ToString() + ".SPLITME");

                WebResponse response = req.GetResponse();

                log.Append("Getting filelist done: " + DateTime.Now.ToString() + ".SPLITME");

                XmlDocument doc = new XmlDocument();
                doc.PreserveWhitespace = true;
                doc.Load(response.GetResponseStream());

                response.Close();

                bool sigOk = CheckSignatureSOAPResponse(doc);

                if (sigOk)
                {
                    // check applicaiton response
                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                    nsmgr.AddNamespace("mod", "http://model.bxd.fi");
                    nsmgr.AddNamespace("", "http://www.w3.org/2000/09/xmldsig#");
                    nsmgr.AddNamespace("c2b", "http://bxd.fi/xmldata/");

                    // get application response
                    XmlNode appResponseNode = doc.SelectSingleNode("//mod:ApplicationResponse", nsmgr);
                    string decodedAppResponse = Encoding.Default.GetString(Convert.FromBase64String(appResponseNode.InnerText));
                    XmlDocument appResponseDoc = new XmlDocument();
                    appResponseDoc.LoadXml(decodedAppResponse);

                    // check response code
                    XmlNode responseCode = appResponseDoc.SelectSingleNode("//c2b:ResponseCode", nsmgr);
                    if (responseCode.InnerText.Equals("00", StringComparison.OrdinalIgnoreCase))
                    {
                        XmlNode sigNode = appResponseDoc.GetElementsByTagName("Signature")[0];
                        sigNode.ParentNode.RemoveChild(sigNode);

                        AppendLog_NET(ref appResponseDoc);

                        // The verified and log-extended response is copied into MSXML only at the
                        // end.
                        DOMDocument30 comResponse = new DOMDocument30();
                        comResponse.loadXML(appResponseDoc.OuterXml);
                        return comResponse;
                    }
                    else
                    {
                        return CreateErrorMessage_COM(responseCode.InnerText);
                    }
                }
                else
                {
                    return CreateErrorMessage_COM(((int)EGateWayTest.ErrorEnums.CHECKSOAPSIGNATUREERROR).ToString());
                }
            }
            catch (Exception ex)
            {
                return CreateErrorMessage_COM(ex.Message);
            }
        }

        /// <summary>
        /// Requests GetUserInfo and returns only the c2b:UserFileTypes subtree of the verified
        /// response as a new document with the log appended. It is the only operation here that
        /// reports the body of an HTTP error response instead of just the exception message.
        /// </summary>
        public XmlDocument GetUserInfo_NET(ref XmlDocument keyXml, string custId, string receiverIdString)
        {
            try
            {
                GetCustomerCertificateCer(keyXml);

                if (CheckCertificateExpiration())
                {
                    string customerIdNS = custCer.GetNameInfo(X509NameType.SimpleName, false);
                    string custCertPw = keyXml.SelectSingleNode("//custcertificatepw").InnerText;
                    string countryCode = custCer.SubjectName.Name.Substring(custCer.SubjectName.Name.LastIndexOf("C=") + 2, 2);

                    keyXml = RenewCertificate(custId, customerIdNS, custCertPw, countryCode);
                }

                // The GetUserInfo request takes only the customer id; no target or file type is
                // sent.
                string getUserInfoAppRequest = CreateGetUserInfoAppRequest(custId);

                XmlDocument soapMessage = CreateSOAPMessage(userInfoCommandType, custId, receiverIdString, getUserInfoAppRequest);

                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(wsUrl);
                req.Timeout = 200000;

                req.Method = "POST";
                req.ContentType = "text/xml; charset=utf-8";
                req.Headers.Add("SOAPAction", "getUserInfo");
                StreamWriter stmw = new StreamWriter(req.GetRequestStream(), Encoding.Default);
                stmw.Write(soapMessage.OuterXml);
                stmw.Flush();
                stmw.Close();

                log.Append("Getting userinfo: " + DateTime.Now.ToString() + ".SPLITME");

                WebResponse response = req.GetResponse();

                log.Append("Getting userinfo done: " + DateTime.Now.ToString() + ".SPLITME");

                XmlDocument doc = new XmlDocument();
                doc.PreserveWhitespace = true;
                doc.Load(response.GetResponseStream());

                response.Close();

                bool sigOk = CheckSignatureSOAPResponse(doc);

                if (sigOk)
                {
                    // check applicaiton response
                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                    nsmgr.AddNamespace("mod", "http://model.bxd.fi");
                    nsmgr.AddNamespace("", "http://www.w3.org/2000/09/xmldsig#");
                    nsmgr.AddNamespace("c2b", "http://bxd.fi/xmldata/");

                    // get application response
                    XmlNode appResponseNode = doc.SelectSingleNode("//mod:ApplicationResponse", nsmgr);
                    string decodedAppResponse = Encoding.Default.GetString(Convert.FromBase64String(appResponseNode.InnerText));
                    XmlDocument appResponseDoc = new XmlDocument();
                    appResponseDoc.LoadXml(decodedAppResponse);

                    // check response code
                    XmlNode responseCode = appResponseDoc.SelectSingleNode("//c2b:ResponseCode", nsmgr);
                    if (responseCode.InnerText.Equals("00", StringComparison.OrdinalIgnoreCase))
                    {
                        XmlDocument returnDoc = new XmlDocument();
                        // Only the UserFileTypes element is copied out; if the response has none,
                        // the lookup gives null, and the exception from OuterXml ends as an
                        // <error> document.
                        XmlNode sigNode = appResponseDoc.SelectSingleNode("//c2b:UserFileTypes", nsmgr);
                        returnDoc.LoadXml(sigNode.OuterXml);

                        AppendLog_NET(ref returnDoc);

                        return returnDoc;
                    }
                    else
                    {
                        return CreateErrorMessage_NET(responseCode.InnerText);
                    }
                }
                else
                {
                    return CreateErrorMessage_NET(((int)EGateWayTest.ErrorEnums.CHECKSOAPSIGNATUREERROR).ToString());
                }
            }
            catch (WebException wex)
            {
                // A WebException with no response, such as a timeout or connection failure, has no
                // body to read, so its message is used.
                if (wex.Response == null)
                {
                    return CreateErrorMessage_NET(wex.Message);
                }

                // For an HTTP error status the server's response body, for instance a SOAP fault,
                // becomes the error message text.
                String responseHtml = new StreamReader(wex.Response.GetResponseStream()).ReadToEnd();
                return CreateErrorMessage_NET(responseHtml);
            }
            catch (Exception ex)
            {
                return CreateErrorMessage_NET(ex.Message);
            }
        }

        /// <summary>
        /// COM form of GetUserInfo_NET returning the UserFileTypes subtree; unlike the .NET form,
        /// an HTTP error gives only the exception message.
        /// </summary>
        public DOMDocument30 GetUserInfo_COM(ref DOMDocument30 keyXml, string custId, string receiverIdString)
        {
            try
            {
                XmlDocument keyXmlNET = new XmlDocument();
                keyXmlNET.LoadXml(keyXml.xml);

                GetCustomerCertificateCer(keyXmlNET);

                if (CheckCertificateExpiration())
                {
                    string customerIdNS = custCer.GetNameInfo(X509NameType.SimpleName, false);
                    string custCertPw = keyXmlNET.SelectSingleNode("//custcertificatepw").InnerText;
                    string countryCode = custCer.SubjectName.Name.Substring(custCer.SubjectName.Name.LastIndexOf("C=") + 2, 2);

                    keyXmlNET = RenewCertificate(custId, customerIdNS, custCertPw, countryCode);

                    keyXml = new DOMDocument30();
                    keyXml.loadXML(keyXmlNET.OuterXml);
                }

                string getUserInfoAppRequest = CreateGetUserInfoAppRequest(custId);

                XmlDocument soapMessage = CreateSOAPMessage(userInfoCommandType, custId, receiverIdString, getUserInfoAppRequest);

                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(wsUrl);
                req.Timeout = 200000;

                req.Method = "POST";
                req.ContentType = "text/xml; charset=utf-8";
                req.Headers.Add("SOAPAction", "getUserInfo");
                StreamWriter stmw = new StreamWriter(req.GetRequestStream(), Encoding.Default);
                stmw.Write(soapMessage.OuterXml);
                stmw.Flush();
                stmw.Close();

                log.Append("Getting userinfo: " + DateTime.Now.ToString() + ".SPLITME");

                WebResponse response = req.GetResponse();

                log.Append("Getting userinfo done: " + DateTime.Now.ToString() + ".SPLITME");

                XmlDocument doc = new XmlDocument();
                doc.PreserveWhitespace = true;
                doc.Load(response.GetResponseStream());

                response.Close();

                bool sigOk = CheckSignatureSOAPResponse(doc);

                if (sigOk)
                {
                    // check applicaiton response
                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                    nsmgr.AddNamespace("mod", "http://model.bxd.fi");
                    nsmgr.AddNamespace("", "http://www.w3.org/2000/09/xmldsig#");
                    nsmgr.AddNamespace("c2b", "http://bxd.fi/xmldata/");

                    // get application response
                    XmlNode appResponseNode = doc.SelectSingleNode("//mod:ApplicationResponse", nsmgr);
                    string decodedAppResponse = Encoding.Default.GetString(Convert.FromBase64String(appResponseNode.InnerText));
                    XmlDocument appResponseDoc = new XmlDocument();
                    appResponseDoc.LoadXml(decodedAppResponse);

                    // check response code
                    XmlNode responseCode = appResponseDoc.SelectSingleNode("//c2b:ResponseCode", nsmgr);
                    if (responseCode.InnerText.Equals("00", StringComparison.OrdinalIgnoreCase))
                    {
                        XmlNode sigNode = appResponseDoc.SelectSingleNode("//c2b:UserFileTypes", nsmgr);

                        DOMDocument30 comResponse = new DOMDocument30();
                        comResponse.loadXML(sigNode.OuterXml);

                        // AppendLog_COM works on the MSXML copy directly, after conversion.
                        AppendLog_COM(ref comResponse);

                        return comResponse;
                    }
                    else
                    {
                        return CreateErrorMessage_COM(responseCode.InnerText);
                    }
                }
                else
                {
                    return CreateErrorMessage_COM(((int)EGateWayTest.ErrorEnums.CHECKSOAPSIGNATUREERROR).ToString());
                }
            }
            catch (Exception ex)
            {
                return CreateErrorMessage_COM(ex.Message);
            }
        }

        /// <summary>
        /// Downloads the files whose references are the texts of //Files/File in files. The result
        /// is &lt;Files&gt;&lt;File&gt;…&lt;/File&gt;&lt;/Files&gt;, with one File for each XML
        /// document found in the decoded Content. Certificate handling and verification follow
        /// SendFile_NET.
        /// </summary>
        public XmlDocument GetFiles_NET(ref XmlDocument keyXml, string custId, string statusString, string targetId, XmlDocument files, string fileTypeString, string receiverIdString)
        {
            try
            {
                GetCustomerCertificateCer(keyXml);

                if (CheckCertificateExpiration())
                {
                    string customerIdNS = custCer.GetNameInfo(X509NameType.SimpleName, false);
                    string custCertPw = keyXml.SelectSingleNode("//custcertificatepw").InnerText;
                    string countryCode = custCer.SubjectName.Name.Substring(custCer.SubjectName.Name.LastIndexOf("C=") + 2, 2);

                    keyXml = RenewCertificate(custId, customerIdNS, custCertPw, countryCode);

                }

                // Each reference in files becomes a FileReference in the signed DownloadFile
                // request.
                string getFileAppRequest = CreateGetFileAppRequest(custId, statusString, files, targetId, fileTypeString);

                XmlDocument soapMessage = CreateSOAPMessage(downloadFileCommandType, custId, receiverIdString, getFileAppRequest);

                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(wsUrl);
                req.Timeout = 200000;

                req.Method = "POST";
                req.ContentType = "text/xml; charset=utf-8";
                req.Headers.Add("SOAPAction", "downloadFile");
                StreamWriter stmw = new StreamWriter(req.GetRequestStream(), Encoding.Default);
                stmw.Write(soapMessage.OuterXml);
                stmw.Flush();
                stmw.Close();

                log.Append("Getting files: " + DateTime.Now.ToString() + ".SPLITME");

                WebResponse response = req.GetResponse();

                log.Append("Getting files done: " + DateTime.Now.ToString() + ".SPLITME");

                XmlDocument doc = new XmlDocument();
                doc.PreserveWhitespace = true;
                doc.Load(response.GetResponseStream());

                response.Close();

                bool sigOk = CheckSignatureSOAPResponse(doc);

                if (sigOk)
                {
                    // check applicaiton response
                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                    nsmgr.AddNamespace("mod", "http://model.bxd.fi");
                    nsmgr.AddNamespace("", "http://www.w3.org/2000/09/xmldsig#");
                    nsmgr.AddNamespace("c2b", "http://bxd.fi/xmldata/");

                    // get application response
                    XmlNode appResponseNode = doc.SelectSingleNode("//mod:ApplicationResponse", nsmgr);
                    string decodedAppResponse = Encoding.Default.GetString(Convert.FromBase64String(appResponseNode.InnerText));
                    XmlDocument appResponseDoc = new XmlDocument();
                    appResponseDoc.LoadXml(decodedAppResponse);

                    // check response code
                    XmlNode responseCode = appResponseDoc.SelectSingleNode("//c2b:ResponseCode", nsmgr);
                    if (responseCode.InnerText.Equals("00", StringComparison.OrdinalIgnoreCase))
                    {
                        XmlDocument returnDoc = new XmlDocument();
                        XmlNode contentNode = appResponseDoc.SelectSingleNode("//c2b:Content", nsmgr);
                        // Content is base64 of UTF-8 text that can hold several XML documents back
                        // to back.
                        string decodedContent = Encoding.UTF8.GetString(Convert.FromBase64String(contentNode.InnerText));
                        // Splitting on this exact declaration both separates the documents and
                        // strips their declarations. For "<?xml version="1.0"
                        // encoding="UTF-8"?><A/><?xml version="1.0" encoding="UTF-8"?><B/>" the
                        // pieces are "<A/>" and "<B/>"; a declaration written any other way is not
                        // split on.
                        string[] contentListTemp = decodedContent.Split(new string[] { "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" }, StringSplitOptions.RemoveEmptyEntries);

                        XmlElement filesElement = returnDoc.CreateElement("Files");
                        foreach (string fileString in contentListTemp)
                        {
                            XmlElement file = returnDoc.CreateElement("File");
                            // InnerText escapes the markup, so each file travels as text; the
                            // caller parses it again, for example with GetDocumentFromNode on the
                            // COM side.
                            file.InnerText = fileString;
                            filesElement.AppendChild(file);
                        }

                        // The Files element becomes the root, which AppendLog_NET then needs.
                        returnDoc.AppendChild(filesElement);

                        AppendLog_NET(ref returnDoc);

                        return returnDoc;
                    }
                    else
                    {
                        return CreateErrorMessage_NET(responseCode.InnerText);
                    }
                }
                else
                {
                    return CreateErrorMessage_NET(((int)EGateWayTest.ErrorEnums.CHECKSOAPSIGNATUREERROR).ToString());
                }
            }
            catch (Exception ex)
            {
                return CreateErrorMessage_NET(ex.Message);
            }
        }

        /// <summary>
        /// COM form of GetFiles_NET, with the file reference list and the result carried as MSXML
        /// documents.
        /// </summary>
        public DOMDocument30 GetFiles_COM(ref DOMDocument30 keyXml, string custId, string statusString, string targetId, DOMDocument30 files, string fileTypeString, string receiverIdString)
        {
            try
            {
                XmlDocument keyXmlNET = new XmlDocument();
                keyXmlNET.LoadXml(keyXml.xml);

                GetCustomerCertificateCer(keyXmlNET);

                if (CheckCertificateExpiration())
                {
                    string customerIdNS = custCer.GetNameInfo(X509NameType.SimpleName, false);
                    string custCertPw = keyXmlNET.SelectSingleNode("//custcertificatepw").InnerText;
                    string countryCode = custCer.SubjectName.Name.Substring(custCer.SubjectName.Name.LastIndexOf("C=") + 2, 2);

                    keyXmlNET = RenewCertificate(custId, customerIdNS, custCertPw, countryCode);

                    keyXml = new DOMDocument30();
                    keyXml.loadXML(keyXmlNET.OuterXml);
                }

                XmlDocument filesXML = new XmlDocument();
                // The reference list is reparsed so CreateGetFileAppRequest can select
                // //Files/File in it.
                filesXML.LoadXml(files.xml);

                string getFileAppRequest = CreateGetFileAppRequest(custId, statusString, filesXML, targetId, fileTypeString);

                XmlDocument soapMessage = CreateSOAPMessage(downloadFileCommandType, custId, receiverIdString, getFileAppRequest);

                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(wsUrl);
                req.Timeout = 200000;

                req.Method = "POST";
                req.ContentType = "text/xml; charset=utf-8";
                req.Headers.Add("SOAPAction", "downloadFile");
                StreamWriter stmw = new StreamWriter(req.GetRequestStream(), Encoding.Default);
                stmw.Write(soapMessage.OuterXml);
                stmw.Flush();
                stmw.Close();

                log.Append("Getting files: " + DateTime.Now.ToString() + ".SPLITME");

                WebResponse response = req.GetResponse();

                log.Append("Getting files done: " + DateTime.Now.ToString() + ".SPLITME");

                XmlDocument doc = new XmlDocument();
                doc.PreserveWhitespace = true;
                doc.Load(response.GetResponseStream());

                response.Close();

                bool sigOk = CheckSignatureSOAPResponse(doc);

                if (sigOk)
                {
                    // check applicaiton response
                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                    nsmgr.AddNamespace("mod", "http://model.bxd.fi");
                    nsmgr.AddNamespace("", "http://www.w3.org/2000/09/xmldsig#");
                    nsmgr.AddNamespace("c2b", "http://bxd.fi/xmldata/");

                    // get application response
                    XmlNode appResponseNode = doc.SelectSingleNode("//mod:ApplicationResponse", nsmgr);
                    string decodedAppResponse = Encoding.Default.GetString(Convert.FromBase64String(appResponseNode.InnerText));
                    XmlDocument appResponseDoc = new XmlDocument();
                    appResponseDoc.LoadXml(decodedAppResponse);

                    // check response code
                    XmlNode responseCode = appResponseDoc.SelectSingleNode("//c2b:ResponseCode", nsmgr);
                    if (responseCode.InnerText.Equals("00", StringComparison.OrdinalIgnoreCase))
                    {
                        XmlNode contentNode = appResponseDoc.SelectSingleNode("//c2b:Content", nsmgr);
                        string decodedContent = Encoding.UTF8.GetString(Convert.FromBase64String(contentNode.InnerText));
                        // Same split on the UTF-8 declaration as in GetFiles_NET, giving one piece
                        // per downloaded document.
                        string[] contentListTemp = decodedContent.Split(new string[] { "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" }, StringSplitOptions.RemoveEmptyEntries);

                        XmlDocument xmlResponse = new XmlDocument();
                        XmlElement filesElement = xmlResponse.CreateElement("Files");
                        foreach (string fileString in contentListTemp)
                        {
                            XmlElement file = xmlResponse.CreateElement("File");
                            file.InnerText = fileString;
                            filesElement.AppendChild(file);
                        }

                        xmlResponse.AppendChild(filesElement);

                        DOMDocument30 comResponse = new DOMDocument30();
                        // The <Files> result is built in .NET XML and converted to MSXML before
                        // the log is added.
                        comResponse.loadXML(xmlResponse.OuterXml);

                        AppendLog_COM(ref comResponse);

                        return comResponse;
                    }
                    else
                    {
                        return CreateErrorMessage_COM(responseCode.InnerText);
                    }
                }
                else
                {
                    return CreateErrorMessage_COM(((int)EGateWayTest.ErrorEnums.CHECKSOAPSIGNATUREERROR).ToString());
                }
            }
            catch (Exception ex)
            {
                return CreateErrorMessage_COM(ex.Message);
            }
        }

        /// <summary>
        /// Checks the response's SOAP signature against the certificate the response itself carries
        /// in wsse:BinarySecurityToken. That certificate must build a chain, and the first element
        /// whose qualified name contains "Signature" must validate with its public key.
        /// </summary>
        private bool CheckSignatureSOAPResponse(XmlDocument xmlDocResponse)
        {
            try
            {
                // load sender certificate 
                XmlNamespaceManager nsmgrResponse = new XmlNamespaceManager(xmlDocResponse.NameTable);
                nsmgrResponse.AddNamespace("wsse", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");

                // The token text is the base64 of the sender's certificate; a missing token makes
                // SelectSingleNode return null, and the exception lands in the catch below.
                X509Certificate2 sendSigningCert = new X509Certificate2(Convert.FromBase64String(xmlDocResponse.SelectSingleNode("//wsse:BinarySecurityToken", nsmgrResponse).InnerText));

                // the response carries the sender certificate itself, so it must chain to a trusted root
                X509Chain chain = new X509Chain();
                // Revocation is not checked, so an unreachable revocation server cannot make the
                // chain build fail.
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                if (!chain.Build(sendSigningCert))
                {
                    return false;
                }

                // load signed info
                XmlNodeList signedNodes = xmlDocResponse.SelectNodes(@".//*[contains(name(),'Signature')]");
                // SignedXmlWithId is needed because the signed body is identified by a wsu:Id
                // attribute, which plain SignedXml does not resolve.
                SignedXmlWithId sigToCheckResponse = new SignedXmlWithId(xmlDocResponse);
                // contains(name(),'Signature') matches on the prefixed name, such as ds:Signature.
                // In document order a Signature element comes before its SignatureValue child, so
                // [0] is the first Signature element unless another matching name appears earlier.
                sigToCheckResponse.LoadXml((XmlElement)signedNodes[0]);

                // check signature 
                return sigToCheckResponse.CheckSignature(sendSigningCert.PublicKey.Key);
            }
            catch
            {
                // The original exception is dropped; callers see only the CHECKSOAPSIGNATUREERROR
                // number.
                throw new Exception(((int)EGateWayTest.ErrorEnums.CHECKSOAPSIGNATUREERROR).ToString());
            }
        }

        private bool CheckSignatureApplicationResponse(XmlDocument xmlDocResponse)
        {
            XmlNamespaceManager nsmgrResponse = new XmlNamespaceManager(xmlDocResponse.NameTable);
            nsmgrResponse.AddNamespace("", "http://www.w3.org/2000/09/xmldsig#");
            nsmgrResponse.AddNamespace("c2b", "http://bxd.fi/xmldata/");

            XmlNode responseCode = xmlDocResponse.SelectSingleNode("//c2b:ResponseCode", nsmgrResponse);
            if (responseCode.InnerText.Equals("00", StringComparison.OrdinalIgnoreCase))
            {
                // load receiver cert
                X509Certificate2 receiveCert = new X509Certificate2(Convert.FromBase64String(xmlDocResponse.SelectSingleNode(@".//*[contains(name(),'X509Certificate')]", nsmgrResponse).InnerText), "", X509KeyStorageFlags.Exportable);

                // load signed info
                XmlNodeList signedNodes = xmlDocResponse.SelectNodes(@".//*[contains(name(),'Signature')]");
                SignedXmlWithId sigToCheckResponse = new SignedXmlWithId(xmlDocResponse);
                sigToCheckResponse.LoadXml((XmlElement)signedNodes[0]);

                return sigToCheckResponse.CheckSignature(custCer.PublicKey.Key);
            }
            else
            {
                throw new Exception(responseCode.InnerText);
            }
        }

        /// <summary>
        /// Loads the customer certificate described by keyXml into custCer. In the PFX form the
        /// child nodes of custcertificate hold base64 chunks that are joined and loaded; in the
        /// serial form its text is a serial number searched for in CurrentUser\My, and custCer is
        /// set only when exactly one certificate matches. Any exception, such as a missing element
        /// or bad base64, becomes "No valid certificate was found".
        /// </summary>
        private void GetCustomerCertificateCer(XmlDocument keyXml)
        {
            try
            {
                if (isThreeSixtyFive)
                {
                    XmlNode certificateNode = keyXml.SelectSingleNode("//custcertificate");
                    string custCertPw = keyXml.SelectSingleNode("//custcertificatepw").InnerText;
                    // Rejoins the chunks written by InsertCertificateChildNodes: three substring
                    // elements of 214, 214 and 72 characters give back the 500-character base64
                    // text.
                    string certificateBase64 = GetCertificateChildNodes(certificateNode);

                    // The empty password matches CreatePfx, which saves without one. Exportable
                    // lets the signing code export the private key later, and PersistKeySet keeps
                    // the key container after this object is released.
                    custCer = new X509Certificate2(Convert.FromBase64String(certificateBase64), "", X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
                }
                else
                {
                    string custCertSerialNumber = keyXml.SelectSingleNode("//custcertificate").InnerText;
                    string custCertPw = keyXml.SelectSingleNode("//custcertificatepw").InnerText;

                    // first we try and find the customers certificate in local store
                    X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                    store.Open(OpenFlags.ReadOnly);
                    // An exact serial-number search; validOnly false includes certificates that
                    // would fail validation.
                    X509Certificate2Collection col = store.Certificates.Find(X509FindType.FindBySerialNumber, custCertSerialNumber, false);

                    if (col != null && col.Count == 1)
                    {
                        custCer = col[0];
                    }
                    else
                    {
                        store.Close();
                    }
                }
            }
            catch (Exception)
            {
                throw new Exception("No valid certificate was found");
            }
        }

        /// <summary>
        /// Gets a first certificate with an activation code. The request carries a PKCS#10 for a
        /// fresh key pair and an HMAC keyed with the code. On response code "00" the generated
        /// private key is attached to the returned certificate, the result is added to
        /// CurrentUser\My and made custCer, and key XML in the form chosen by isThreeSixtyFive is
        /// returned with the activation code as custcertificatepw. Every exception gives the
        /// GETCERTIFICATEERROR number.
        /// </summary>
        public XmlDocument GetCertificate(string custId, string certificateHolder, string activationCode, string countryCode)
        {
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(wsCertificateUrl);
                req.Timeout = 200000;

                req.Method = "POST";
                req.ContentType = "text/xml; charset=utf-8";
                req.Headers.Add("soapAction", "getCertificate");

                // Building this request generates the key pair in cerKp, and the code after the
                // response attaches that pair's private key. No other certificate request may run
                // on this instance between the two steps.
                XmlDocument soapMessage = CreateSoapCertificateRequest(custId, certificateHolder, activationCode, countryCode);

                StreamWriter stmw = new StreamWriter(req.GetRequestStream(), Encoding.Default);
                stmw.Write(soapMessage.OuterXml);
                stmw.Flush();
                stmw.Close();

                WebResponse response = req.GetResponse();

                XmlDocument xmlResponse = new XmlDocument();
                xmlResponse.PreserveWhitespace = true;
                xmlResponse.Load(response.GetResponseStream());

                response.Close();

                XmlNamespaceManager nsmgrResponse = new XmlNamespaceManager(xmlResponse.NameTable);
                // The certificate service uses its own namespaces: ApplicationResponse sits in the
                // CertificateService namespace and the data elements in the xmldata one.
                nsmgrResponse.AddNamespace("cer", "http://bxd.fi/CertificateService");
                nsmgrResponse.AddNamespace("bxd", "http://filetransfer.nordea.com/xmldata/");

                // get application response
                XmlNode appResponseNode = xmlResponse.SelectSingleNode("//cer:ApplicationResponse", nsmgrResponse);
                string decodedAppResponse = Encoding.Default.GetString(Convert.FromBase64String(appResponseNode.InnerText));
                XmlDocument appResponseDoc = new XmlDocument();
                appResponseDoc.LoadXml(decodedAppResponse);

                // check response code
                XmlNode responseCode = appResponseDoc.SelectSingleNode("//bxd:ResponseCode", nsmgrResponse);
                if (responseCode.InnerText.Equals("00", StringComparison.OrdinalIgnoreCase))
                {
                    // The nested path picks the certificate text inside Certificates/Certificate;
                    // only the first match is used.
                    string base64Cert = appResponseDoc.SelectSingleNode("//bxd:Certificates/bxd:Certificate/bxd:Certificate", nsmgrResponse).InnerText;

                    // The returned certificate is loaded with the activation code as password,
                    // using the same key flags as the other loads.
                    custCer = new X509Certificate2(Convert.FromBase64String(base64Cert), activationCode, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

                    CspParameters parms = new CspParameters();
                    // A fresh GUID names a new container in the machine key store, and KeyNumber 1
                    // selects the exchange key slot.
                    parms.KeyContainerName = System.Guid.NewGuid().ToString();
                    parms.KeyNumber = 1;
                    parms.Flags = CspProviderFlags.UseMachineKeyStore;

                    // StoreKeyContainer keeps these parameters on .NET Framework and substitutes
                    // the container Mono's store looks in.
                    RSACryptoServiceProvider rsaKey = new RSACryptoServiceProvider(StoreKeyContainer(custCer, parms));
                    // Copies the BouncyCastle private key from cerKp into that container; the cast
                    // needs the CRT key form that RsaKeyPairGenerator produces.
                    rsaKey.ImportParameters(Org.BouncyCastle.Security.DotNetUtilities.ToRSAParameters(cerKp.Private as Org.BouncyCastle.Crypto.Parameters.RsaPrivateCrtKeyParameters));
                    // Persisting keeps the key in its container after this provider object is
                    // gone.
                    rsaKey.PersistKeyInCsp = true;

                    // Joining certificate and key in a PFX and reloading it gives a custCer that
                    // carries the private key needed for signing.
                    custCer = new X509Certificate2(CreatePfx(custCer, cerKp.Private), "", X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

                    X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                    store.Open(OpenFlags.ReadWrite);
                    // The serial-number key XML form depends on this entry, because
                    // GetCustomerCertificateCer searches this store for it.
                    store.Add(custCer);
                    store.Close();

                    // The PFX form embeds the certificate and key in the key XML; the serial form
                    // stores only the serial number.
                    if (isThreeSixtyFive)
                    {
                        return BuildCertificateXml(custCer, activationCode);
                    }
                    else
                    {
                        return BuildCertificateXml(custCer.SerialNumber, activationCode);
                    }
                }
                else
                {
                    // A response code other than "00" is returned as the error message.
                    return CreateErrorMessage_NET(responseCode.InnerText);
                }
            }
            catch (Exception)
            {
                return CreateErrorMessage_NET(((int)EGateWayTest.ErrorEnums.GETCERTIFICATEERROR).ToString());
            }
        }

        /// <summary>
        /// COM form of GetCertificate, with the same request, key handling and store update; it
        /// returns the serial-number key XML as an MSXML document.
        /// </summary>
        public DOMDocument30 GetCertificate_COM(string custId, string certificateHolder, string activationCode, string countryCode)
        {
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(wsCertificateUrl);
                req.Timeout = 200000;

                req.Method = "POST";
                req.ContentType = "text/xml; charset=utf-8";
                req.Headers.Add("soapAction", "getCertificate");

                XmlDocument soapMessage = CreateSoapCertificateRequest(custId, certificateHolder, activationCode, countryCode);

                StreamWriter stmw = new StreamWriter(req.GetRequestStream(), Encoding.Default);
                stmw.Write(soapMessage.OuterXml);
                stmw.Flush();
                stmw.Close();

                WebResponse response = req.GetResponse();

                XmlDocument xmlResponse = new XmlDocument();
                xmlResponse.PreserveWhitespace = true;
                xmlResponse.Load(response.GetResponseStream());

                response.Close();

                XmlNamespaceManager nsmgrResponse = new XmlNamespaceManager(xmlResponse.NameTable);
                nsmgrResponse.AddNamespace("cer", "http://bxd.fi/CertificateService");
                nsmgrResponse.AddNamespace("bxd", "http://filetransfer.nordea.com/xmldata/");

                // get application response
                XmlNode appResponseNode = xmlResponse.SelectSingleNode("//cer:ApplicationResponse", nsmgrResponse);
                string decodedAppResponse = Encoding.Default.GetString(Convert.FromBase64String(appResponseNode.InnerText));
                XmlDocument appResponseDoc = new XmlDocument();
                appResponseDoc.LoadXml(decodedAppResponse);

                // check response code
                XmlNode responseCode = appResponseDoc.SelectSingleNode("//bxd:ResponseCode", nsmgrResponse);
                if (responseCode.InnerText.Equals("00", StringComparison.OrdinalIgnoreCase))
                {
                    string base64Cert = appResponseDoc.SelectSingleNode("//bxd:Certificates/bxd:Certificate/bxd:Certificate", nsmgrResponse).InnerText;

                    custCer = new X509Certificate2(Convert.FromBase64String(base64Cert), activationCode, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

                    CspParameters parms = new CspParameters();
                    parms.KeyContainerName = System.Guid.NewGuid().ToString();
                    parms.KeyNumber = 1;
                    parms.Flags = CspProviderFlags.UseMachineKeyStore;

                    RSACryptoServiceProvider rsaKey = new RSACryptoServiceProvider(StoreKeyContainer(custCer, parms));
                    rsaKey.ImportParameters(Org.BouncyCastle.Security.DotNetUtilities.ToRSAParameters(cerKp.Private as Org.BouncyCastle.Crypto.Parameters.RsaPrivateCrtKeyParameters));
                    rsaKey.PersistKeyInCsp = true;

                    custCer = new X509Certificate2(CreatePfx(custCer, cerKp.Private), "", X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

                    X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                    store.Open(OpenFlags.ReadWrite);
                    store.Add(custCer);
                    store.Close();

                    DOMDocument30 comResponse = new DOMDocument30();
                    // Built from the serial number of the certificate just added to the store.
                    XmlDocument returnDoc = BuildCertificateXml(custCer.SerialNumber, activationCode);
                    comResponse.loadXML(returnDoc.OuterXml);
                    return comResponse;
                }
                else
                {
                    return CreateErrorMessage_COM(responseCode.InnerText);
                }
            }
            catch (Exception)
            {
                return CreateErrorMessage_COM(((int)EGateWayTest.ErrorEnums.GETCERTIFICATEERROR).ToString());
            }
        }

        /// <summary>
        /// Generates a new 1024-bit RSA pair into cerKp, replacing any earlier pair, and returns a
        /// DER PKCS#10 request whose subject is CN=holder, C=country, SERIALNUMBER=serialNumber in
        /// that order. Both callers pass the customer id as serialNumber.
        /// </summary>
        private byte[] GetPKCS10Request(string certificateHolder, string serialNumber, string countryCode)
        {
            // Settings for Nordea. 1024 keys needed to fit in the built in buffer within the hardware boxes we are adressing.
            RsaKeyPairGenerator gen = new RsaKeyPairGenerator();
            // CryptoApiRandomGenerator draws BouncyCastle's randomness from the platform's
            // cryptographic random number generator.
            gen.Init(new KeyGenerationParameters(new SecureRandom(new CryptoApiRandomGenerator()), 1024));
            cerKp = gen.GenerateKeyPair();

            IDictionary attrs = new Hashtable();
            attrs[X509Name.CN] = certificateHolder;
            attrs[X509Name.C] = countryCode;
            attrs[X509Name.SerialNumber] = serialNumber;

            // A Hashtable keeps no order, so this list fixes the order of the subject's
            // attributes.
            ArrayList ord = new ArrayList();

            ord.Add(X509Name.CN);
            ord.Add(X509Name.C);
            ord.Add(X509Name.SerialNumber);

            X509Name subject = new X509Name(ord, attrs);


            return generatePKCS10CertificationRequest(subject, cerKp.Private, cerKp.Public);
        }

        /// <summary>
        /// Builds the request with a critical key-usage extension (key encipherment and certificate
        /// signing) carried as a request attribute, signs it with SHA-1 and RSA using privateKey,
        /// and returns the DER bytes. Exceptions pass through to the caller.
        /// </summary>
        private byte[] generatePKCS10CertificationRequest(X509Name subject, AsymmetricKeyParameter privateKey, AsymmetricKeyParameter publicKey)
        {
            try
            {
                // specify key usage
                var keyUsage = new KeyUsage(KeyUsage.KeyEncipherment | KeyUsage.KeyCertSign);
                var exGen = new X509ExtensionsGenerator();
                exGen.AddExtension(X509Extensions.KeyUsage, true, keyUsage);
                var attribute = new AttributeX509(PkcsObjectIdentifiers.Sha1WithRsaEncryption, new DerSet(exGen.Generate()));
                
                // The signature factory holds the private key that signs the request; the public
                // key is embedded in the request itself.
                Asn1SignatureFactory factory = new Asn1SignatureFactory("SHA1WITHRSA", privateKey);
                Pkcs10CertificationRequest request = new Pkcs10CertificationRequest(factory, subject, publicKey, new DerSet(attribute), privateKey);

                return request.GetDerEncoded();

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds the certificate service's CertApplicationRequest for a first certificate. It
        /// holds the header fields, the base64 PKCS#10 as Content, and an HMAC-SHA1 of the DER
        /// bytes keyed with the activation code; the code itself is not placed in the request. The
        /// finished XML is returned base64-encoded for the SOAP ApplicationRequest element.
        /// </summary>
        private string CreateCertApplicationRequest(string custId, string activationCode, string certificateHolder, string countryCode)
        {
            XmlDocument xmlDoc = new XmlDocument();

            XmlElement appRequest = xmlDoc.CreateElement("CertApplicationRequest", "http://filetransfer.nordea.com/xmldata/");

            XmlElement custIdNode = xmlDoc.CreateElement("CustomerId", "http://filetransfer.nordea.com/xmldata/");
            custIdNode.InnerText = custId;

            XmlElement timestampNode = xmlDoc.CreateElement("Timestamp", "http://filetransfer.nordea.com/xmldata/");
            // A custom format with literal T and Z: UTC time to the second with no fraction,
            // unlike the "O" format used in file-service requests.
            timestampNode.InnerText = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");

            XmlElement environmentNode = xmlDoc.CreateElement("Environment", "http://filetransfer.nordea.com/xmldata/");
            environmentNode.InnerText = environmentString;

            XmlElement softwareIdNode = xmlDoc.CreateElement("SoftwareId", "http://filetransfer.nordea.com/xmldata/");
            softwareIdNode.InnerText = "Dalrodex_Software_CorporateAccess_Communication";

            XmlElement commandNode = xmlDoc.CreateElement("Command", "http://filetransfer.nordea.com/xmldata/");
            commandNode.InnerText = "GetCertificate";

            XmlElement serviceNode = xmlDoc.CreateElement("Service", "http://filetransfer.nordea.com/xmldata/");
            serviceNode.InnerText = "service";

            XmlElement contentNode = xmlDoc.CreateElement("Content", "http://filetransfer.nordea.com/xmldata/");

            // This call also replaces cerKp, and the HMAC below has to be computed over these same
            // DER bytes.
            byte[] derEncodedPkcs10 = GetPKCS10Request(certificateHolder, custId, countryCode);

            contentNode.InnerText = Convert.ToBase64String(derEncodedPkcs10);

            XmlElement hmacNode = xmlDoc.CreateElement("HMAC", "http://filetransfer.nordea.com/xmldata/");
            hmacNode.InnerText = CreateHMACSignature(activationCode, derEncodedPkcs10);

            // Children are appended in this fixed order, with HMAC last.
            appRequest.AppendChild(custIdNode);
            appRequest.AppendChild(timestampNode);
            appRequest.AppendChild(environmentNode);
            appRequest.AppendChild(softwareIdNode);
            appRequest.AppendChild(commandNode);
            appRequest.AppendChild(serviceNode);
            appRequest.AppendChild(contentNode);
            appRequest.AppendChild(hmacNode);

            xmlDoc.AppendChild(appRequest);

            // The serialized XML is turned into bytes with Encoding.Default and then encoded as
            // base64.
            return Convert.ToBase64String(Encoding.Default.GetBytes(xmlDoc.OuterXml));
        }

        /// <summary>
        /// Same request as CreateCertApplicationRequest but with no HMAC: the whole document is
        /// instead signed with the current custCer. It must therefore run while custCer still holds
        /// the certificate being renewed.
        /// </summary>
        private string CreateRenewCertApplicationRequest(string custId, string certificateHolder, string countryCode)
        {
            XmlDocument xmlDoc = new XmlDocument();

            XmlElement appRequest = xmlDoc.CreateElement("CertApplicationRequest", "http://filetransfer.nordea.com/xmldata/");

            XmlElement custIdNode = xmlDoc.CreateElement("CustomerId", "http://filetransfer.nordea.com/xmldata/");
            custIdNode.InnerText = custId;

            XmlElement timestampNode = xmlDoc.CreateElement("Timestamp", "http://filetransfer.nordea.com/xmldata/");
            timestampNode.InnerText = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");

            XmlElement environmentNode = xmlDoc.CreateElement("Environment", "http://filetransfer.nordea.com/xmldata/");
            environmentNode.InnerText = environmentString;

            XmlElement softwareIdNode = xmlDoc.CreateElement("SoftwareId", "http://filetransfer.nordea.com/xmldata/");
            softwareIdNode.InnerText = "Dalrodex_Software_CorporateAccess_Communication";

            XmlElement commandNode = xmlDoc.CreateElement("Command", "http://filetransfer.nordea.com/xmldata/");
            commandNode.InnerText = "GetCertificate";

            XmlElement serviceNode = xmlDoc.CreateElement("Service", "http://filetransfer.nordea.com/xmldata/");
            serviceNode.InnerText = "service";

            XmlElement contentNode = xmlDoc.CreateElement("Content", "http://filetransfer.nordea.com/xmldata/");

            // Generates the new key pair into cerKp; the old certificate's key is used only for
            // the signature below.
            byte[] derEncodedPkcs10 = GetPKCS10Request(certificateHolder, custId, countryCode);

            contentNode.InnerText = Convert.ToBase64String(derEncodedPkcs10);

            appRequest.AppendChild(custIdNode);
            appRequest.AppendChild(timestampNode);
            appRequest.AppendChild(environmentNode);
            appRequest.AppendChild(softwareIdNode);
            appRequest.AppendChild(commandNode);
            appRequest.AppendChild(serviceNode);
            appRequest.AppendChild(contentNode);

            xmlDoc.AppendChild(appRequest);

            // The enveloped signature is appended as the last child after Content, so nothing may
            // be added to the document after this.
            SignApplicationRequest(custCer, ref xmlDoc);

            return Convert.ToBase64String(Encoding.Default.GetBytes(xmlDoc.OuterXml));
        }

        /// <summary>
        /// Renews the customer certificate. It sends a PKCS#10 for a new key pair signed with the
        /// current certificate, installs the returned certificate as GetCertificate does, and
        /// returns the new key XML. activationCode here receives the existing custcertificatepw,
        /// which is reused as the password in the new key XML. Any exception returns an
        /// &lt;error&gt; document with RENEWCERTIFICATEERROR instead of throwing.
        /// </summary>
        private XmlDocument RenewCertificate(string custId, string certificateHolder, string activationCode, string countryCode)
        {
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(wsCertificateUrl);
                req.Timeout = 200000;

                req.Method = "POST";
                req.ContentType = "text/xml; charset=utf-8";
                req.Headers.Add("soapAction", "getCertificate");

                // Built while custCer is still the old certificate; building it also creates the
                // new pair in cerKp.
                XmlDocument soapMessage = CreateRenewSoapCertificateRequest(custId, certificateHolder, countryCode);

                StreamWriter stmw = new StreamWriter(req.GetRequestStream(), Encoding.Default);
                stmw.Write(soapMessage.OuterXml);
                stmw.Flush();
                stmw.Close();

                WebResponse response = req.GetResponse();

                XmlDocument xmlResponse = new XmlDocument();
                xmlResponse.PreserveWhitespace = true;
                xmlResponse.Load(response.GetResponseStream());

                response.Close();

                XmlNamespaceManager nsmgrResponse = new XmlNamespaceManager(xmlResponse.NameTable);
                nsmgrResponse.AddNamespace("cer", "http://bxd.fi/CertificateService");
                nsmgrResponse.AddNamespace("bxd", "http://filetransfer.nordea.com/xmldata/");

                // get application response
                XmlNode appResponseNode = xmlResponse.SelectSingleNode("//cer:ApplicationResponse", nsmgrResponse);
                string decodedAppResponse = Encoding.Default.GetString(Convert.FromBase64String(appResponseNode.InnerText));
                XmlDocument appResponseDoc = new XmlDocument();
                appResponseDoc.LoadXml(decodedAppResponse);

                // check response code
                XmlNode responseCode = appResponseDoc.SelectSingleNode("//bxd:ResponseCode", nsmgrResponse);
                if (responseCode.InnerText.Equals("00", StringComparison.OrdinalIgnoreCase))
                {
                    string base64Cert = appResponseDoc.SelectSingleNode("//bxd:Certificates/bxd:Certificate/bxd:Certificate", nsmgrResponse).InnerText;

                    // From here on custCer is the new certificate, so all later signing on this
                    // instance uses it.
                    custCer = new X509Certificate2(Convert.FromBase64String(base64Cert), activationCode, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

                    CspParameters parms = new CspParameters();
                    parms.KeyContainerName = System.Guid.NewGuid().ToString();
                    parms.KeyNumber = 1;
                    parms.Flags = CspProviderFlags.UseMachineKeyStore;

                    RSACryptoServiceProvider rsaKey = new RSACryptoServiceProvider(StoreKeyContainer(custCer, parms));
                    rsaKey.ImportParameters(Org.BouncyCastle.Security.DotNetUtilities.ToRSAParameters(cerKp.Private as Org.BouncyCastle.Crypto.Parameters.RsaPrivateCrtKeyParameters));
                    rsaKey.PersistKeyInCsp = true;

                    // Same PFX join as in GetCertificate, so the renewed custCer carries the new
                    // private key.
                    custCer = new X509Certificate2(CreatePfx(custCer, cerKp.Private), "", X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

                    X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                    store.Open(OpenFlags.ReadWrite);
                    store.Add(custCer);
                    store.Close();

                    if (isThreeSixtyFive)
                    {
                        return BuildCertificateXml(custCer, activationCode);
                    }
                    else
                    {
                        return BuildCertificateXml(custCer.SerialNumber, activationCode);
                    }
                }
                else
                {
                    // A response code other than "00" is returned as an error document, which the
                    // caller then treats as its key XML.
                    return CreateErrorMessage_NET(responseCode.InnerText);
                }
            }
            catch (Exception)
            {
                return (XmlDocument)CreateErrorMessage_NET(((int)EGateWayTest.ErrorEnums.RENEWCERTIFICATEERROR).ToString());
            }
        }

        /// <summary>
        /// Wraps the renewal request in a SOAP envelope for the certificate service. It has an
        /// empty header with no WS-Security signature, and a getCertificatein element holding a
        /// RequestHeader (sender, request id, timestamp) and the base64 application request.
        /// </summary>
        private XmlDocument CreateRenewSoapCertificateRequest(string custId, string certificateHolder, string countryCode)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", string.Empty);
            XmlElement envelope = xmlDoc.CreateElement("soapenv:Envelope", "http://schemas.xmlsoap.org/soap/envelope/");
            envelope.SetAttribute("xmlns:cer", "http://bxd.fi/CertificateService");

            XmlElement header = xmlDoc.CreateElement("soapenv:Header", "http://schemas.xmlsoap.org/soap/envelope/");
            envelope.AppendChild(header);

            XmlElement body = xmlDoc.CreateElement("soapenv:Body", "http://schemas.xmlsoap.org/soap/envelope/");
            XmlElement certRequest = xmlDoc.CreateElement("cer:getCertificatein", "http://bxd.fi/CertificateService");

            XmlElement reqHeader = xmlDoc.CreateElement("cer:RequestHeader", "http://bxd.fi/CertificateService");

            XmlElement senderId = xmlDoc.CreateElement("cer:SenderId", "http://bxd.fi/CertificateService");
            senderId.InnerText = custId;

            XmlElement requestId = xmlDoc.CreateElement("cer:RequestId", "http://bxd.fi/CertificateService");
            // Keeps the first 30 of the 36 characters of a GUID string, cutting off the last 6 hex
            // digits of its final group.
            requestId.InnerText = Guid.NewGuid().ToString().Substring(0, 30);

            XmlElement timestamp = xmlDoc.CreateElement("cer:Timestamp", "http://bxd.fi/CertificateService");
            timestamp.InnerText = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");

            reqHeader.AppendChild(senderId);
            reqHeader.AppendChild(requestId);
            reqHeader.AppendChild(timestamp);

            certRequest.AppendChild(reqHeader);

            XmlElement appRequest = xmlDoc.CreateElement("cer:ApplicationRequest", "http://bxd.fi/CertificateService");

            // The inner request is already signed and base64-encoded when it is placed here.
            appRequest.InnerText = CreateRenewCertApplicationRequest(custId, certificateHolder, countryCode);

            certRequest.AppendChild(appRequest);

            body.AppendChild(certRequest);
            envelope.AppendChild(body);

            xmlDoc.AppendChild(envelope);

            return xmlDoc;
        }

        /// <summary>
        /// Key XML in the serial-number form: &lt;certificate&gt; with &lt;custcertificate&gt;
        /// holding the serial and &lt;custcertificatepw&gt; the password, the shape
        /// GetCustomerCertificateCer reads.
        /// </summary>
        private XmlDocument BuildCertificateXml(string serialNumber, string password)
        {
            XmlDocument cerXml = new XmlDocument();

            XmlElement certificate = cerXml.CreateElement("certificate");
            XmlElement custCertificate = cerXml.CreateElement("custcertificate");
            custCertificate.InnerText = serialNumber;
            XmlElement custCertificatePw = cerXml.CreateElement("custcertificatepw");
            custCertificatePw.InnerText = password;

            certificate.AppendChild(custCertificate);
            certificate.AppendChild(custCertificatePw);
            cerXml.AppendChild(certificate);

            return cerXml;
        }

        /// <summary>
        /// Key XML in the embedded form: the certificate and its RSA private key as a password-less
        /// PFX, base64-encoded and split into &lt;substring&gt; children of custcertificate. The
        /// certificate's private key must be RSA and exportable, which the Exportable load flags in
        /// this class provide.
        /// </summary>
        public XmlDocument BuildCertificateXml(X509Certificate2 certificate, string password)
        {
            XmlDocument cerXml = new XmlDocument();

            XmlElement certificateNode = cerXml.CreateElement("certificate");
            XmlElement custCertificate = cerXml.CreateElement("custcertificate");
            XmlElement custCertificatePw = cerXml.CreateElement("custcertificatepw");
            custCertificatePw.InnerText = password;

            certificateNode.AppendChild(custCertificate);
            certificateNode.AppendChild(custCertificatePw);
            cerXml.AppendChild(certificateNode);

            // GetRsaKeyPair converts the .NET private key to BouncyCastle form so CreatePfx can
            // write it; the chunks are inserted after custcertificate is already in the document.
            InsertCertificateChildNodes(ref cerXml, ref custCertificate, Convert.ToBase64String(CreatePfx(certificate, DotNetUtilities.GetRsaKeyPair((RSA)certificate.PrivateKey).Private)));

            return cerXml;
        }

        /// <summary>
        /// The certificate with its private key as a password-less PFX, written by BouncyCastle: Mono can't set
        /// X509Certificate2.PrivateKey, and its CopyWithPrivateKey and PFX export lose a key part that starts
        /// with a zero byte.
        /// </summary>
        private static byte[] CreatePfx(X509Certificate2 certificate, AsymmetricKeyParameter privateKey)
        {
            // One entry under the alias "key" holds the private key with a one-certificate chain.
            Pkcs12Store store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry("key", new AsymmetricKeyEntry(privateKey), new[] { new X509CertificateEntry(DotNetUtilities.FromX509Certificate(certificate)) });
            MemoryStream pfx = new MemoryStream();
            // Saved with an empty password; every load of these bytes in this class passes "" to
            // match.
            store.Save(pfx, new char[0], new SecureRandom());
            return pfx.ToArray();
        }

        /// <summary>
        /// The key container for a certificate put in CurrentUser\My: the one given, or on Mono, whose X509Store.Add
        /// keeps the certificate without its key, the user container Mono's store finds that certificate's key in,
        /// named by the hex hash of its to-be-signed part (with the hash of its signature algorithm).
        /// </summary>
        private static CspParameters StoreKeyContainer(X509Certificate2 certificate, CspParameters parms)
        {
            // Outside Mono the caller's parameters are returned unchanged.
            if (Type.GetType("Mono.Runtime") == null)
            {
                return parms;
            }
            // A FriendlyName such as "sha1RSA" becomes "sha1", so HashAlgorithm.Create returns
            // SHA-1 for a SHA-1/RSA certificate.
            HashAlgorithm hash = HashAlgorithm.Create(certificate.SignatureAlgorithm.FriendlyName.Replace("RSA", ""));
            // BitConverter writes "AB-CD-…"; removing the dashes gives the container name "ABCD…".
            // No flags are set, so this names a user-level container.
            return new CspParameters { KeyContainerName = BitConverter.ToString(hash.ComputeHash(DotNetUtilities.FromX509Certificate(certificate).GetTbsCertificate())).Replace("-", "") };
        }

        /// <summary>
        /// Replaces the element's content with &lt;substring&gt; children of at most 214 characters
        /// each, in order: 500 characters of base64 become chunks of 214, 214 and 72. Existing
        /// children are removed only when there is text to write.
        /// </summary>
        private void InsertCertificateChildNodes(ref XmlDocument certificateXml, ref XmlElement xmlElement, string certificateBase64)
        {
            if (certificateBase64.Length > 0 && xmlElement.HasChildNodes)
            {
                xmlElement.RemoveAll();
            }

            while (certificateBase64.Length > 0)
            {
                xmlElement.AppendChild(CreateElement(certificateXml, "substring", certificateBase64.Substring(0, Math.Min(214, certificateBase64.Length))));
                certificateBase64 = certificateBase64.Remove(0, Math.Min(214, certificateBase64.Length));
            }
        }

        /// <summary>
        /// Creates an element with no namespace and sets its text from value unless value is the
        /// empty string.
        /// </summary>
        private XmlElement CreateElement(XmlDocument xmlDocument, string name, string value = null)
        {
            XmlElement element = xmlDocument.CreateElement(name);
            if (value != string.Empty)
            {
                element.InnerText = value;
            }

            return element;
        }

        /// <summary>
        /// Concatenates the text of all child nodes in order, reversing
        /// InsertCertificateChildNodes; an element with no children gives the empty string.
        /// </summary>
        private string GetCertificateChildNodes(XmlNode xmlNode)
        {
            string certificate = string.Empty;

            for (int i = 0; i < xmlNode.ChildNodes.Count; i++)
            {
                certificate += xmlNode.ChildNodes[i].InnerText;
            }

            return certificate;
        }

        /// <summary>
        /// Same envelope as CreateRenewSoapCertificateRequest, but carrying the HMAC-protected
        /// first-certificate request; calling it generates the key pair in cerKp.
        /// </summary>
        private XmlDocument CreateSoapCertificateRequest(string custId, string certificateHolder, string activationCode, string countryCode)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", string.Empty);
            XmlElement envelope = xmlDoc.CreateElement("soapenv:Envelope", "http://schemas.xmlsoap.org/soap/envelope/");
            envelope.SetAttribute("xmlns:cer", "http://bxd.fi/CertificateService");

            XmlElement header = xmlDoc.CreateElement("soapenv:Header", "http://schemas.xmlsoap.org/soap/envelope/");
            envelope.AppendChild(header);

            XmlElement body = xmlDoc.CreateElement("soapenv:Body", "http://schemas.xmlsoap.org/soap/envelope/");
            XmlElement certRequest = xmlDoc.CreateElement("cer:getCertificatein", "http://bxd.fi/CertificateService");

            XmlElement reqHeader = xmlDoc.CreateElement("cer:RequestHeader", "http://bxd.fi/CertificateService");

            XmlElement senderId = xmlDoc.CreateElement("cer:SenderId", "http://bxd.fi/CertificateService");
            senderId.InnerText = custId;

            XmlElement requestId = xmlDoc.CreateElement("cer:RequestId", "http://bxd.fi/CertificateService");
            // The first 30 characters of a GUID string serve as the request id, as in the renewal
            // envelope.
            requestId.InnerText = Guid.NewGuid().ToString().Substring(0, 30);

            XmlElement timestamp = xmlDoc.CreateElement("cer:Timestamp", "http://bxd.fi/CertificateService");
            timestamp.InnerText = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");

            reqHeader.AppendChild(senderId);
            reqHeader.AppendChild(requestId);
            reqHeader.AppendChild(timestamp);

            certRequest.AppendChild(reqHeader);

            XmlElement appRequest = xmlDoc.CreateElement("cer:ApplicationRequest", "http://bxd.fi/CertificateService");

            appRequest.InnerText = CreateCertApplicationRequest(custId, activationCode, certificateHolder, countryCode);

            certRequest.AppendChild(appRequest);

            body.AppendChild(certRequest);
            envelope.AppendChild(body);

            xmlDoc.AppendChild(envelope);

            return xmlDoc;
        }

        /// <summary>
        /// HMAC-SHA1 keyed with the UTF-8 bytes of secret over the DER request, returned as base64.
        /// </summary>
        private string CreateHMACSignature(string secret, byte[] derEncodedPkcs10)
        {
            HMACSHA1 hmac = new HMACSHA1(Encoding.UTF8.GetBytes(secret));
            return Convert.ToBase64String(hmac.ComputeHash(derEncodedPkcs10));
        }

        /// <summary>
        /// Builds the file-service envelope: an empty wsse:Security header and a body with a fresh
        /// wsu:Id that holds cor:&lt;commandType&gt; with a RequestHeader and the base64
        /// application request. It then signs the body with SignSoap using custCer. Any failure, a
        /// signing failure included, is rethrown with the GENERATESOAPREQUESTERROR number.
        /// </summary>
        private XmlDocument CreateSOAPMessage(string commandType, string custId, string receiverIdString, string base64EncodedAppRequest)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", string.Empty);
                XmlElement envelope = xmlDoc.CreateElement("soapenv:Envelope", "http://schemas.xmlsoap.org/soap/envelope/");
                envelope.SetAttribute("xmlns:cor", "http://bxd.fi/CorporateFileService");
                envelope.SetAttribute("xmlns:mod", "http://model.bxd.fi");

                XmlElement header = xmlDoc.CreateElement("soapenv:Header", "http://schemas.xmlsoap.org/soap/envelope/");
                // The literal prefixed name matters because SignSoap finds this element by the tag
                // name "wsse:Security".
                XmlElement security = xmlDoc.CreateElement("wsse:Security", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");

                header.AppendChild(security);
                envelope.AppendChild(header);

                XmlElement body = xmlDoc.CreateElement("soapenv:Body", "http://schemas.xmlsoap.org/soap/envelope/");

                // A fresh id for each message; SignSoap's reference "#id-…" points at this body.
                string signBodyId = "id-" + Guid.NewGuid().ToString();
                body.SetAttribute("xmlns:wsu", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
                // Setting the attribute in the utility namespace makes it wsu:Id, which base
                // SignedXml does not find by itself; SignedXmlWithId resolves it.
                body.SetAttribute("Id", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd", signBodyId);

                XmlElement command = xmlDoc.CreateElement("cor:" + commandType, "http://bxd.fi/CorporateFileService");

                XmlElement reqHeader = xmlDoc.CreateElement("mod:RequestHeader", "http://model.bxd.fi");

                XmlElement senderId = xmlDoc.CreateElement("mod:SenderId", "http://model.bxd.fi");
                senderId.InnerText = custId;

                XmlElement requestId = xmlDoc.CreateElement("mod:RequestId", "http://model.bxd.fi");
                // The full 36-character GUID here, unlike the 30-character id in certificate
                // requests.
                requestId.InnerText = Guid.NewGuid().ToString();

                XmlElement timestamp = xmlDoc.CreateElement("mod:Timestamp", "http://model.bxd.fi");
                // "O" gives the ISO 8601 round-trip form with fractional seconds and a trailing Z
                // for UTC.
                timestamp.InnerText = DateTime.UtcNow.ToString("O");

                XmlElement language = xmlDoc.CreateElement("mod:Language", "http://model.bxd.fi");
                language.InnerText = "DK";

                XmlElement userAgent = xmlDoc.CreateElement("mod:UserAgent", "http://model.bxd.fi");
                userAgent.InnerText = userAgentString;

                XmlElement receiverId = xmlDoc.CreateElement("mod:ReceiverId", "http://model.bxd.fi");
                // The receiver id comes from the caller unchanged.
                receiverId.InnerText = receiverIdString;

                reqHeader.AppendChild(senderId);
                reqHeader.AppendChild(requestId);
                reqHeader.AppendChild(timestamp);
                reqHeader.AppendChild(language);
                reqHeader.AppendChild(userAgent);
                reqHeader.AppendChild(receiverId);

                command.AppendChild(reqHeader);

                XmlElement appRequest = xmlDoc.CreateElement("mod:ApplicationRequest", "http://model.bxd.fi");
                appRequest.InnerText = base64EncodedAppRequest;
                
                command.AppendChild(appRequest);

                body.AppendChild(command);

                envelope.AppendChild(body);

                xmlDoc.AppendChild(envelope);

                // Signing comes last because the digest covers the finished body; any change to
                // the body after this breaks the signature.
                SignSoap(custCer, signBodyId, ref xmlDoc);

                return xmlDoc;
            }
            catch (Exception)
            {
                throw new Exception(((int)EGateWayTest.ErrorEnums.GENERATESOAPREQUESTERROR).ToString());
            }
        }

        /// <summary>
        /// Builds the UploadFile application request: header elements, GZIP compression flags, the
        /// file type, and Content holding base64 of the gzipped UTF-8 text of contentXml. It then
        /// appends an enveloped signature made with custCer and returns the whole XML
        /// base64-encoded. Any failure becomes GENERATESENDFILEAPPLICATIONREQUEST.
        /// </summary>
        private string CreateSendFileAppRequest(string custId, XmlDocument contentXml, string targetIdString, string fileTypeString)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();

                XmlElement appRequest = xmlDoc.CreateElement("ApplicationRequest", "http://bxd.fi/xmldata/");

                XmlElement customerId = xmlDoc.CreateElement("CustomerId", "http://bxd.fi/xmldata/");
                customerId.InnerText = custId;

                XmlElement timestamp = xmlDoc.CreateElement("Timestamp", "http://bxd.fi/xmldata/");
                timestamp.InnerText = DateTime.UtcNow.ToString("O");

                XmlElement environment = xmlDoc.CreateElement("Environment", "http://bxd.fi/xmldata/");
                environment.InnerText = environmentString;

                XmlElement softwareId = xmlDoc.CreateElement("SoftwareId", "http://bxd.fi/xmldata/");
                softwareId.InnerText = userAgentString;

                XmlElement targetId = xmlDoc.CreateElement("TargetId", "http://bxd.fi/xmldata/");
                targetId.InnerText = targetIdString;

                XmlElement command = xmlDoc.CreateElement("Command", "http://bxd.fi/xmldata/");
                command.InnerText = "UploadFile";

                XmlElement compression = xmlDoc.CreateElement("Compression", "http://bxd.fi/xmldata/");
                compression.InnerText = "true";

                XmlElement compressionMethod = xmlDoc.CreateElement("CompressionMethod", "http://bxd.fi/xmldata/");
                compressionMethod.InnerText = "GZIP";

                XmlElement content = xmlDoc.CreateElement("Content", "http://bxd.fi/xmldata/");
                // The steps run in this order: UTF-8 bytes, then gzip, then base64. The
                // Compression and CompressionMethod elements declare the gzip step to the
                // receiver.
                content.InnerText = Convert.ToBase64String(Compress(Encoding.UTF8.GetBytes(contentXml.OuterXml)));

                // file type string from input
                XmlElement fileType = xmlDoc.CreateElement("FileType", "http://bxd.fi/xmldata/");
                fileType.InnerText = fileTypeString;

                // Children go in this order, with Content last before the signature that
                // SignApplicationRequest adds.
                appRequest.AppendChild(customerId);
                appRequest.AppendChild(command);
                appRequest.AppendChild(timestamp);
                appRequest.AppendChild(environment);
                appRequest.AppendChild(targetId);
                appRequest.AppendChild(compression);
                appRequest.AppendChild(compressionMethod);
                appRequest.AppendChild(softwareId);
                appRequest.AppendChild(fileType);
                appRequest.AppendChild(content);

                xmlDoc.AppendChild(appRequest);

                SignApplicationRequest(custCer, ref xmlDoc);

                return Convert.ToBase64String(Encoding.Default.GetBytes(xmlDoc.OuterXml));
            }
            catch (Exception)
            {
                throw new Exception(((int)EGateWayTest.ErrorEnums.GENERATESENDFILEAPPLICATIONREQUEST).ToString());
            }
        }

        /// <summary>
        /// Builds the DownloadFileList request with the Status, TargetId and FileType filters and
        /// an empty Content element. StartDate and EndDate are added only when those strings are
        /// non-empty and are created without a namespace, unlike the other children. It is signed
        /// and base64-encoded like the upload request.
        /// </summary>
        private string CreateGetFileListAppRequest(string custId, string statusString, string targetIdString, string fileTypeString, string startDateString = "", string endDateString = "")
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();

                XmlElement appRequest = xmlDoc.CreateElement("ApplicationRequest", "http://bxd.fi/xmldata/");

                XmlElement customerId = xmlDoc.CreateElement("CustomerId", "http://bxd.fi/xmldata/");
                customerId.InnerText = custId;

                XmlElement timestamp = xmlDoc.CreateElement("Timestamp", "http://bxd.fi/xmldata/");
                timestamp.InnerText = DateTime.UtcNow.ToString("O");

                XmlElement environment = xmlDoc.CreateElement("Environment", "http://bxd.fi/xmldata/");
                environment.InnerText = environmentString;

                XmlElement softwareId = xmlDoc.CreateElement("SoftwareId", "http://bxd.fi/xmldata/");
                softwareId.InnerText = userAgentString;

                XmlElement command = xmlDoc.CreateElement("Command", "http://bxd.fi/xmldata/");
                command.InnerText = "DownloadFileList";

                XmlElement status = xmlDoc.CreateElement("Status", "http://bxd.fi/xmldata/");
                status.InnerText = statusString;

                XmlElement targetId = xmlDoc.CreateElement("TargetId", "http://bxd.fi/xmldata/");
                targetId.InnerText = targetIdString;

                XmlElement fileType = xmlDoc.CreateElement("FileType", "http://bxd.fi/xmldata/");
                fileType.InnerText = fileTypeString;

                // Content stays empty in a list request.
                XmlElement content = xmlDoc.CreateElement("Content", "http://bxd.fi/xmldata/");

                appRequest.AppendChild(customerId);
                appRequest.AppendChild(command);
                appRequest.AppendChild(timestamp);
                appRequest.AppendChild(status);
                appRequest.AppendChild(environment);
                appRequest.AppendChild(targetId);
                appRequest.AppendChild(softwareId);
                appRequest.AppendChild(fileType);
                appRequest.AppendChild(content);

                if (!string.IsNullOrEmpty(startDateString))
                {
                    XmlElement element = xmlDoc.CreateElement("StartDate");
                    element.InnerText = startDateString;
                    appRequest.AppendChild(element);
                }

                if (!string.IsNullOrEmpty(endDateString))
                {
                    XmlElement element = xmlDoc.CreateElement("EndDate");
                    element.InnerText = endDateString;
                    appRequest.AppendChild(element);
                }


                // The date elements, when present, come after Content and before the signature.
                xmlDoc.AppendChild(appRequest);

                SignApplicationRequest(custCer, ref xmlDoc);

                return Convert.ToBase64String(Encoding.Default.GetBytes(xmlDoc.OuterXml));
            }
            catch (Exception)
            {
                throw new Exception(((int)EGateWayTest.ErrorEnums.GENERATEGETFILELISTAPPLICATIONREQUEST).ToString());
            }
        }

        /// <summary>
        /// Builds the GetUserInfo request with a fixed ExecutionSerial of "1", signed and
        /// base64-encoded like the others; failures become GENERATEGETUSERINFOAPPLICATIONREQUEST.
        /// </summary>
        private string CreateGetUserInfoAppRequest(string custId)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();

                XmlElement appRequest = xmlDoc.CreateElement("ApplicationRequest", "http://bxd.fi/xmldata/");

                XmlElement customerId = xmlDoc.CreateElement("CustomerId", "http://bxd.fi/xmldata/");
                customerId.InnerText = custId;

                XmlElement timestamp = xmlDoc.CreateElement("Timestamp", "http://bxd.fi/xmldata/");
                timestamp.InnerText = DateTime.UtcNow.ToString("O");

                XmlElement environment = xmlDoc.CreateElement("Environment", "http://bxd.fi/xmldata/");
                environment.InnerText = environmentString;

                XmlElement softwareId = xmlDoc.CreateElement("SoftwareId", "http://bxd.fi/xmldata/");
                softwareId.InnerText = userAgentString;

                XmlElement command = xmlDoc.CreateElement("Command", "http://bxd.fi/xmldata/");
                command.InnerText = "GetUserInfo";

                XmlElement executionSerial = xmlDoc.CreateElement("ExecutionSerial", "http://bxd.fi/xmldata/");
                executionSerial.InnerText = "1";

                appRequest.AppendChild(customerId);
                appRequest.AppendChild(command);
                appRequest.AppendChild(timestamp);
                appRequest.AppendChild(environment);
                appRequest.AppendChild(executionSerial);
                appRequest.AppendChild(softwareId);

                xmlDoc.AppendChild(appRequest);

                SignApplicationRequest(custCer, ref xmlDoc);

                return Convert.ToBase64String(Encoding.Default.GetBytes(xmlDoc.OuterXml));
            }
            catch (Exception)
            {
                throw new Exception(((int)EGateWayTest.ErrorEnums.GENERATEGETUSERINFOAPPLICATIONREQUEST).ToString());
            }
        }

        /// <summary>
        /// Builds the DownloadFile request, in which each //Files/File text in files becomes one
        /// FileReference. An empty list yields an empty FileReferences element. Failures become
        /// GENERATEGETFILEAPPLICATIONREQUEST.
        /// </summary>
        private string CreateGetFileAppRequest(string custId, string statusString, XmlDocument files, string targetIdString, string fileTypeString)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();

                XmlElement appRequest = xmlDoc.CreateElement("ApplicationRequest", "http://bxd.fi/xmldata/");

                XmlElement customerId = xmlDoc.CreateElement("CustomerId", "http://bxd.fi/xmldata/");
                customerId.InnerText = custId;

                XmlElement timestamp = xmlDoc.CreateElement("Timestamp", "http://bxd.fi/xmldata/");
                timestamp.InnerText = DateTime.UtcNow.ToString("O");

                XmlElement environment = xmlDoc.CreateElement("Environment", "http://bxd.fi/xmldata/");
                environment.InnerText = environmentString;

                XmlElement softwareId = xmlDoc.CreateElement("SoftwareId", "http://bxd.fi/xmldata/");
                softwareId.InnerText = userAgentString;

                XmlElement command = xmlDoc.CreateElement("Command", "http://bxd.fi/xmldata/");
                command.InnerText = "DownloadFile";

                XmlElement status = xmlDoc.CreateElement("Status", "http://bxd.fi/xmldata/");
                status.InnerText = statusString;

                XmlElement fileReferences = xmlDoc.CreateElement("FileReferences", "http://bxd.fi/xmldata/");

                XmlElement targetId = xmlDoc.CreateElement("TargetId", "http://bxd.fi/xmldata/");
                targetId.InnerText = targetIdString;

                XmlElement fileType = xmlDoc.CreateElement("FileType", "http://bxd.fi/xmldata/");
                fileType.InnerText = fileTypeString;

                appRequest.AppendChild(customerId);
                appRequest.AppendChild(command);
                appRequest.AppendChild(timestamp);
                appRequest.AppendChild(status);
                appRequest.AppendChild(environment);
                // Matches File elements under any Files element in the document and copies each
                // one's text as a reference.
                foreach (XmlNode fileNode in files.SelectNodes("//Files/File"))
                {
                    XmlElement fileReference = xmlDoc.CreateElement("FileReference", "http://bxd.fi/xmldata/");
                    fileReference.InnerText = fileNode.InnerText;

                    fileReferences.AppendChild(fileReference);
                }

                // FileReferences is placed after Environment and before TargetId.
                appRequest.AppendChild(fileReferences);
                appRequest.AppendChild(targetId);
                appRequest.AppendChild(softwareId);
                appRequest.AppendChild(fileType);

                xmlDoc.AppendChild(appRequest);

                SignApplicationRequest(custCer, ref xmlDoc);

                return Convert.ToBase64String(Encoding.Default.GetBytes(xmlDoc.OuterXml));
            }
            catch (Exception)
            {
                throw new Exception(((int)EGateWayTest.ErrorEnums.GENERATEGETFILEAPPLICATIONREQUEST).ToString());
            }
        }

        /// <summary>
        /// Adds a &lt;logs&gt; element with one &lt;log&gt; for each entry as the last child of the
        /// root. A log of "A.SPLITMEB.SPLITME" splits into "A." and "B.", and RemoveEmptyEntries
        /// drops the empty tail. The document must already have a root element.
        /// </summary>
        private void AppendLog_NET(ref XmlDocument doc)
        {
            XmlElement logs = doc.CreateElement("logs");
            string[] logArray = log.ToString().Split(new String[] { "SPLITME" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string s in logArray)
            {
                XmlElement logString = doc.CreateElement("log");
                logString.InnerText = s;
                logs.AppendChild(logString);
            }

            doc.DocumentElement.AppendChild(logs);
        }

        /// <summary>
        /// MSXML version of AppendLog_NET with the same splitting.
        /// </summary>
        private void AppendLog_COM(ref DOMDocument30 doc)
        {
            IXMLDOMElement logs = doc.createElement("logs");
            string[] logArray = log.ToString().Split(new String[] { "SPLITME" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string s in logArray)
            {
                IXMLDOMElement logString = doc.createElement("log");
                logString.text = s;
                logs.appendChild(logString);
            }

            doc.documentElement.appendChild(logs);
        }

        /// <summary>
        /// Returns a document with an XML declaration, an &lt;error&gt; root holding
        /// &lt;message&gt;, and the appended logs. The message is a service response code, an
        /// ErrorEnums number or exception text.
        /// </summary>
        private XmlDocument CreateErrorMessage_NET(string message)
        {
            XmlDocument doc = new XmlDocument();

            XmlDeclaration xmlDeclaration = doc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement root = doc.DocumentElement;
            // The document is still empty, so DocumentElement is null and the declaration simply
            // becomes its first node.
            doc.InsertBefore(xmlDeclaration, root);

            XmlElement error = doc.CreateElement("error");
            XmlElement errorMessage = doc.CreateElement("message");
            XmlText errorMessageText = doc.CreateTextNode(message);
            errorMessage.AppendChild(errorMessageText);

            error.AppendChild(errorMessage);
            doc.AppendChild(error);

            AppendLog_NET(ref doc);

            return doc;
        }

        /// <summary>
        /// MSXML counterpart of CreateErrorMessage_NET with the same &lt;error&gt;, &lt;message&gt;
        /// and &lt;logs&gt; layout.
        /// </summary>
        private DOMDocument30 CreateErrorMessage_COM(string message)
        {
            DOMDocument30 doc = new DOMDocument30();

            // MSXML represents the declaration as an "xml" processing instruction; only the
            // version is given.
            doc.appendChild(doc.createProcessingInstruction("xml", "version=\"1.0\""));

            IXMLDOMElement error = doc.createElement("error");
            IXMLDOMElement errorMessage = doc.createElement("message");
            errorMessage.appendChild(doc.createTextNode(message));

            error.appendChild(errorMessage);
            doc.appendChild(error);

            AppendLog_COM(ref doc);

            return doc;
        }

        /// <summary>
        /// Gzips the bytes in memory for the upload Content.
        /// </summary>
        private byte[] Compress(byte[] bytData)
        {
            try
            {
                MemoryStream ms = new MemoryStream();
                GZipStream s = new GZipStream(ms, CompressionMode.Compress);
                s.Write(bytData, 0, bytData.Length);
                // Closing the GZipStream writes the gzip trailer into the MemoryStream. ToArray
                // still works on the closed MemoryStream, and the result is complete only after
                // this line.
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
                using (var memoryStream = new MemoryStream(bytInput))
                {
                    using (var gzip = new GZipStream(memoryStream, CompressionMode.Decompress))
                    {
                        using (var output = new MemoryStream())
                        {
                            var buffer = new byte[4096];
                            int length;
                            while ((length = gzip.Read(buffer, 0, buffer.Length)) > 0)
                                output.Write(buffer, 0, length);
                            return output.ToArray();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Appends an enveloped XML-DSig signature to the root of toSign. It uses inclusive C14N,
        /// RSA-SHA1 and a SHA-1 digest over the whole document (empty reference URI plus the
        /// enveloped transform). KeyInfo carries the certificate's friendly name, RSA public key,
        /// the certificate, its issuer and serial, and its subject. Failures become
        /// SIGNAPPLICATIONREQUESTERROR.
        /// </summary>
        private void SignApplicationRequest(X509Certificate2 signCert, ref XmlDocument toSign)
        {
            try
            {
                // get xml string for private key of certificate
                string privateKeyXml = signCert.PrivateKey.ToXmlString(true);

                // The exported private key, which ToXmlString(true) can produce only from an
                // exportable key, is loaded into a fresh provider for signing.
                RSACryptoServiceProvider rsaKey = new RSACryptoServiceProvider(new CspParameters(24)); // 24 corresponds to PROV_RSA_AES
                // Not persisted, so the temporary key container is removed when the provider is
                // disposed.
                rsaKey.PersistKeyInCsp = false;
                rsaKey.FromXmlString(privateKeyXml);

                SignedXmlWithId sig = new SignedXmlWithId(toSign);
                sig.SigningKey = rsaKey;

                KeyInfo sendKeyInfo = new KeyInfo();

                KeyInfoName keyInfoName = new KeyInfoName();
                keyInfoName.Value = signCert.FriendlyName;

                // RSAKeyValue writes only the public modulus and exponent into KeyInfo.
                RSAKeyValue rsaKV = new RSAKeyValue(rsaKey);

                KeyInfoX509Data keyInfoX509Data = new KeyInfoX509Data(signCert);
                keyInfoX509Data.AddIssuerSerial(signCert.IssuerName.Name, signCert.SerialNumber);
                keyInfoX509Data.AddSubjectName(signCert.SubjectName.Name);

                sendKeyInfo.AddClause(keyInfoName);
                sendKeyInfo.AddClause(rsaKV);
                sendKeyInfo.AddClause(keyInfoX509Data);

                sig.KeyInfo = sendKeyInfo;

                sig.SignedInfo.CanonicalizationMethod = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315";
                XmlDsigC14NTransform c14Trans = (XmlDsigC14NTransform)sig.SignedInfo.CanonicalizationMethodObject;

                sig.SignedInfo.SignatureMethod = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";

                Reference reference = new Reference();
                reference.Uri = ""; // reference for enveloped

                // The enveloped transform leaves the Signature element out of the digest, so
                // appending it to the signed document afterwards does not change the digest.
                XmlDsigEnvelopedSignatureTransform envTransform = new XmlDsigEnvelopedSignatureTransform();
                reference.AddTransform(envTransform);
                reference.DigestMethod = "http://www.w3.org/2000/09/xmldsig#sha1";
                sig.AddReference(reference);

                // Every element must already be in toSign here, because the digest is taken now.
                sig.ComputeSignature();

                XmlElement signature = sig.GetXml();

                // ImportNode is needed because GetXml builds the signature element in a separate
                // document.
                toSign.DocumentElement.AppendChild(toSign.ImportNode(signature, true));
            }
            catch (Exception)
            {
                throw new Exception(((int)EGateWayTest.ErrorEnums.SIGNAPPLICATIONREQUESTERROR).ToString());
            }
        }

        /// <summary>
        /// Signs the SOAP body for WS-Security. It adds a BinarySecurityToken with the certificate
        /// to wsse:Security and signs the element whose wsu:Id is toSignIdBody with exclusive C14N
        /// and RSA-SHA1. KeyInfo holds a SecurityTokenReference to the token, and the signature
        /// goes into the same header. Failures become SIGNSOAPREQUESTERROR.
        /// </summary>
        private void SignSoap(X509Certificate2 signCert, string toSignIdBody, ref XmlDocument toSign)
        {
            try
            {
                // get xml string for private key of certificate
                string privateKeyXml = signCert.PrivateKey.ToXmlString(true);

                // Same temporary-provider arrangement as in SignApplicationRequest; the key is not
                // kept after signing.
                RSACryptoServiceProvider rsaKey = new RSACryptoServiceProvider(new CspParameters(24)); // 24 corresponds to PROV_RSA_AES
                rsaKey.PersistKeyInCsp = false;
                rsaKey.FromXmlString(privateKeyXml);

                // on the SOAP wrapper we add BinarySecurityToken
                XmlElement binarySecurityToken = toSign.CreateElement("wsse:BinarySecurityToken", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");

                binarySecurityToken.SetAttribute("EncodingType", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary");
                binarySecurityToken.SetAttribute("ValueType", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3");
                // The id "CertId-<serial>" must equal the "#CertId-<serial>" URI in the
                // SecurityTokenReference below.
                binarySecurityToken.SetAttribute("wsu:Id", "CertId-" + signCert.SerialNumber);
                binarySecurityToken.SetAttribute("xmlns:wsu", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");

                // append certificate encoded in base 64
                binarySecurityToken.InnerText = Convert.ToBase64String(signCert.Export(X509ContentType.Cert));

                // The header is found by its prefixed name, so the prefix set in CreateSOAPMessage
                // must stay "wsse".
                toSign.DocumentElement.GetElementsByTagName("wsse:Security")[0].AppendChild(binarySecurityToken);

                // prepare certificate for signing
                SignedXmlWithId sig = new SignedXmlWithId(toSign);
                sig.SigningKey = rsaKey;

                // Random ids for Signature and KeyInfo; nothing else in the message refers to
                // them.
                sig.Signature.Id = "Signature-" + Guid.NewGuid().ToString();

                // create keyInfo
                KeyInfo sendKeyInfo = new KeyInfo();
                sendKeyInfo.Id = "KeyId-" + Guid.NewGuid().ToString();

                // create subnode to be appended to keyInfo
                XmlElement securityTokenReferenceElement = toSign.CreateElement("wsse:SecurityTokenReference", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
                securityTokenReferenceElement.SetAttribute("xmlns:wsu", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
                // The SecurityTokenReference also gets its own wsu:Id, a fresh GUID after "STRId".
                securityTokenReferenceElement.SetAttribute("Id", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd", "STRId" + Guid.NewGuid().ToString());

                XmlElement referenceElement = toSign.CreateElement("wsse:Reference", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
                referenceElement.SetAttribute("URI", "#CertId-" + signCert.SerialNumber);
                referenceElement.SetAttribute("ValueType", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3");

                securityTokenReferenceElement.AppendChild(referenceElement);

                // KeyInfoNode places this custom element in KeyInfo unchanged.
                KeyInfoNode infoNode = new KeyInfoNode();
                infoNode.LoadXml(securityTokenReferenceElement);

                sendKeyInfo.AddClause(infoNode);

                sig.KeyInfo = sendKeyInfo;

                sig.SignedInfo.CanonicalizationMethod = "http://www.w3.org/2001/10/xml-exc-c14n#";
                XmlDsigExcC14NTransform c14Trans = (XmlDsigExcC14NTransform)sig.SignedInfo.CanonicalizationMethodObject;

                sig.SignedInfo.SignatureMethod = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";

                Reference reference = new Reference();
                // Only the body is referenced, so the header contents, the token included, fall
                // outside the digest.
                reference.Uri = "#" + toSignIdBody;

                // Exclusive C14N as the reference transform leaves envelope namespace declarations
                // that the body does not use out of the digest.
                XmlDsigExcC14NTransform envTransform = new XmlDsigExcC14NTransform();
                reference.AddTransform(envTransform);
                reference.DigestMethod = "http://www.w3.org/2000/09/xmldsig#sha1";
                sig.AddReference(reference);

                sig.ComputeSignature();

                XmlElement signature = sig.GetXml();
                // The signature is appended after signing and sits in the header, outside the
                // digested body.
                toSign.DocumentElement.GetElementsByTagName("wsse:Security")[0].AppendChild(toSign.ImportNode(signature, true));
            }
            catch (Exception)
            {
                throw new Exception(((int)EGateWayTest.ErrorEnums.SIGNSOAPREQUESTERROR).ToString());
            }
        }

        /// <summary>
        ///     This custom SignedXml class helps out with XmlDSignatures that don't use an ID attribute for 
        ///     a reference element.
        /// </summary>
        private class SignedXmlWithId : SignedXml
        {
            /// <summary>
            /// Built over the whole document so that references can be resolved anywhere in it.
            /// </summary>
            public SignedXmlWithId(XmlDocument xml)
                : base(xml)
            {
            }

            public SignedXmlWithId(XmlElement xmlElement)
                : base(xmlElement)
            {
            }

            public SignedXmlWithId()
            {
            }

            /// <summary>
            /// Lets references such as "#id-…" reach elements identified only by a wsu:Id
            /// attribute. Base SignedXml checks the unqualified Id, id and ID attributes; when that
            /// finds nothing, this searches for wsu:Id in the utility namespace, with the id placed
            /// in the XPath between double quotes.
            /// </summary>
            public override XmlElement GetIdElement(XmlDocument doc, string id)
            {
                XmlElement elem = base.GetIdElement(doc, id);

                if (elem == null)
                {
                    XmlNamespaceManager nsManager = new XmlNamespaceManager(doc.NameTable);
                    nsManager.AddNamespace("wsu", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
                    elem = doc.SelectSingleNode("//*[@wsu:Id=\"" + id + "\"]", nsManager) as XmlElement;
                }

                return elem;
            }

            public void ComputeSignature(string prefix)
            {
                this.BuildDigestedReferences();

                AsymmetricAlgorithm key = SigningKey;

                if (key == null)
                    throw new CryptographicException("Cryptography_Xml_LoadKeyFailed");

                if (SignedInfo.SignatureMethod == null)
                {
                    if (key is DSA)
                    {
                        SignedInfo.SignatureMethod = XmlDsigDSAUrl;
                    }
                    else if (key is RSA)
                    {
                        if (SignedInfo.SignatureMethod == null)
                            SignedInfo.SignatureMethod = XmlDsigRSASHA1Url;
                    }
                    else
                    {
                        throw new CryptographicException("Cryptography_Xml_CreatedKeyFailed");
                    }
                }

                //// See if there is a signature description class defined in the Config file 
                SignatureDescription signatureDescription = CryptoConfig.CreateFromName(SignedInfo.SignatureMethod) as SignatureDescription;
                if (signatureDescription == null)
                    throw new CryptographicException("Cryptography_Xml_SignatureDescriptionNotCreated");
                HashAlgorithm hashAlgorithm = signatureDescription.CreateDigest();
                if (hashAlgorithm == null)
                    throw new CryptographicException("Cryptography_Xml_CreateHashAlgorithmFailed");

                GetC14NDigest(hashAlgorithm, prefix);

                m_signature.SignatureValue = signatureDescription.CreateFormatter(key).CreateSignature(hashAlgorithm);
            }

            public XmlElement GetXml(string prefix)
            {
                XmlElement e = base.GetXml();

                SetPrefix(prefix, e);

                return e;
            }

            private void BuildDigestedReferences()
            {
                Type t = typeof(SignedXml);
                var mi = t.GetMethod("BuildDigestedReferences", System.Reflection.BindingFlags.Instance |
                                                          System.Reflection.BindingFlags.NonPublic);
                mi.Invoke(this, new object[] { });
            }

            private byte[] GetC14NDigest(HashAlgorithm hash, string prefix)
            {
                XmlDocument doc = new XmlDocument();
                doc.PreserveWhitespace = true;
                XmlElement e = SignedInfo.GetXml();
                doc.AppendChild(doc.ImportNode(e, true));

                Transform t = SignedInfo.CanonicalizationMethodObject;

                SetPrefix(prefix, doc.DocumentElement);

                t.LoadInput(doc);
                return t.GetDigestedOutput(hash);
            }

            private void SetPrefix(string prefix, XmlNode node)
            {
                foreach (XmlNode n in node.ChildNodes)
                {
                    SetPrefix(prefix, n);
                    n.Prefix = prefix;
                }
            }
        }

    }
}
