/*
 * Talks to a bank's corporate file web service over SOAP to list, download and upload files for a
 * customer, and wraps the PKIWS certificate checks. Each file operation optionally loads the
 * customer's certificate XML from <path>/<customerId>.xml and passes it to PKIWS.Init. It then
 * builds a bxd ApplicationRequest, signs it with the customer signing certificate and encrypts it
 * for the bank's encryption certificate. The request is sent through a WCF binding that adds
 * WS-Security using the same certificates. A "00" response is decrypted, its signature is checked
 * against the bank signing certificate and one element is extracted; other outcomes become <error>
 * documents. Log lines gather in a per-instance StringBuilder that GetLogEntry returns as XML.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Security;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Security;
using System.Text;
using System.Xml;

namespace Dalrodex.DB.WS
{
    /// <summary>
    /// Each instance keeps its own log. The size limit and send timeout are static fields read by
    /// the static binding factory, so any constructor that sets them also changes them for
    /// instances created earlier.
    /// </summary>
    public class EDIWS
    {
        /// <summary>
        /// Defaults to 2000000. It is used as the transport's received-message and buffer limits
        /// and as every reader quota. A value above Int32.MaxValue makes the Convert.ToInt32 calls
        /// in the binding throw OverflowException.
        /// </summary>
        private static long maxReceivedMessageSize = 2000000;
        /// <summary>
        /// _hour, _minutes and _seconds together form the binding's send timeout. While all three
        /// are 0, the framework's default timeout is kept.
        /// </summary>
        private static int _hour;
        private static int _minutes;
        private static int _seconds;
        /// <summary>
        /// The single endpoint used by all three file operations, read through DBWSUrl.
        /// </summary>
        Uri dbWSUrl = new Uri("https://businessWS.danskebank.com/financialservice/edifileservice.asmx");
        /// <summary>
        /// Per-instance log. Each operation appends timestamped lines here, and PKIWS instances
        /// receive the same builder by reference.
        /// </summary>
        StringBuilder logBuilder = new StringBuilder();
        /// <summary>
        /// softwareId and version are concatenated into each request's SoftwareId element and into
        /// the log header.
        /// </summary>
        string softwareId = "DalrodexSoftware_NaviStat_";
        string version = "1.0.4";

        /// <summary>
        /// Leaves the static size and timeout as the most recent constructor left them.
        /// </summary>
        public EDIWS()
        {
            logBuilder.AppendLine();
            logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + softwareId + version);
        }

        /// <summary>
        /// Replaces the static size limit for every instance. The timeout fields keep their current
        /// values.
        /// </summary>
        public EDIWS(long maxRcvMsgSize)
        {
            logBuilder.AppendLine();
            logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + softwareId + version);
            maxReceivedMessageSize = maxRcvMsgSize;
        }

        /// <summary>
        /// Sets both the static size limit and the static timeout parts, so bindings built later by
        /// any instance use them.
        /// </summary>
        public EDIWS(long maxRcvMsgSize, int hour, int minutes, int seconds)
        {
            logBuilder.AppendLine();
            logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + softwareId + version);
            maxReceivedMessageSize = maxRcvMsgSize;
            _hour = hour;
            _minutes = minutes;
            _seconds = seconds;
        }

        /// <summary>
        /// Sets only the static timeout parts; the size limit keeps its current value.
        /// </summary>
        public EDIWS(int hour, int minutes, int seconds)
        {
            logBuilder.AppendLine();
            logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + softwareId + version);
            _hour = hour;
            _minutes = minutes;
            _seconds = seconds;
        }

        /// <summary>
        /// Delegates to PKIWS.VerifyRootCert. Any exception is logged and turned into false, and
        /// the finished line is written on every path because it sits in finally.
        /// </summary>
        public bool RootCerInstalled()
        {
            logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + "EDIWS RootCerInstalled started");
            PKIWS pki = new PKIWS(ref logBuilder);
            try
            {
                return pki.VerifyRootCert();
            }
            catch (Exception ex)
            {
                logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + ex.Message);
                return false;
            }
            finally
            {
                logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + "EDIWS RootCerInstalled finished");
            }

        }
        /// <summary>
        /// Uses the same wrapper pattern around PKIWS.CertInitiated: an exception is logged by
        /// message and the result becomes false.
        /// </summary>
        public bool CertInitiated(string customerId, string path)
        {
            logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + "EDIWS CertInitiated started");
            PKIWS pki = new PKIWS(ref logBuilder);
            try
            {
                return pki.CertInitiated(customerId, path);
            }
            catch (Exception ex)
            {
                logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + ex.Message);
                return false;
            }
            finally
            {
                logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + "EDIWS CertInitiated finished");
            }
        }
        /// <summary>
        /// certXml is passed by ref through to PKIWS.InitiateCert. resultXml is written only when
        /// an exception occurs, becoming &lt;error&gt;message&lt;/error&gt;; on a normal return it
        /// keeps whatever the caller passed in.
        /// </summary>
        public bool InitiateCertificates(ref XmlDocument certXml, string customerId, string pin, ref XmlDocument resultXml, string path = "")
        {
            logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + "EDIWS InitiateCertificates started");
            PKIWS pki = new PKIWS(ref logBuilder);
            try
            {
                return pki.InitiateCert(ref certXml, customerId, pin, path);
            }
            catch (Exception ex)
            {
                logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + ex.Message);
                resultXml = new XmlDocument();
                resultXml.LoadXml("<error>" + ex.Message + "</error>");
                return false;
            }
            finally
            {
                logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + "EDIWS InitiateCertificates finished");
            }
        }
        /// <summary>
        /// Lists the files the bank holds for customerId, optionally filtered by status, date range
        /// and file type. It returns the FileDescriptors element as its own document, or an
        /// &lt;error&gt; document.
        /// </summary>
        public XmlDocument DownloadFileList(ref XmlDocument certXml, string customerId, string status = "", string startDate = "", string endDate = "", string fileType = "", string path = "")
        {
            // Stays empty when no path is given; PKIWS.Init then receives an empty path together
            // with the certXml supplied by the caller.
            string initiateKeyPath = string.Empty;
            // Spaces are stripped before the check, so a path made only of spaces counts as no
            // path. Otherwise <path>/<customerId>.xml is loaded into certXml, replacing its
            // previous content.
            if (path.Replace(" ", "") != "")
            {
                initiateKeyPath = Path.Combine(path, customerId + @".xml");
                certXml.Load(initiateKeyPath);
            }
            logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + "EDIWS DownloadFileList started");
            // The binding and client are created before the try, so a failure here propagates to
            // the caller instead of producing an <error> document.
            CustomBinding binding = CreateMutualDualCertificateBinding();
            EndpointAddress bankEndpointAddress = new EndpointAddress(DBWSUrl);
            CorporateFileService.CorporateFileServicePortTypeClient bankClient = new CorporateFileService.CorporateFileServicePortTypeClient(binding, bankEndpointAddress);
            CorporateFileService.DownloadFileListRequest downloadFileListReq = new CorporateFileService.DownloadFileListRequest();
            CorporateFileService.RequestHeader reqHeader = new CorporateFileService.RequestHeader();
            CorporateFileService.ResponseHeader resHeader = new CorporateFileService.ResponseHeader();
            try
            {
                PKIWS pki = new PKIWS(ref logBuilder);
                // One UTC instant feeds both the SOAP header timestamp and, in round-trip "o"
                // format, the bxd Timestamp element, so the two always match.
                DateTime dTReqTimestamp = DateTime.UtcNow;
                string timeStamp = dTReqTimestamp.ToString("o");
                // Concatenates local day of year, hour, minute and second without padding. For
                // example, day 45 at 09:05:07 gives "45" + "9" + "5" + "7" = "45957".
                string requestId = DateTime.Now.DayOfYear.ToString() + DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString();
                // Must run before CustSign, BankSign and BankEncr are read from pki below, since
                // every certificate used for this call comes from that object.
                pki.Init(ref certXml, initiateKeyPath, customerId);
                // CustSign serves both as the WS-Security client certificate and, further down, as
                // the key for the inner XML signature. BankSign is the service certificate the
                // binding uses for the bank side.
                bankClient.ClientCredentials.ClientCertificate.Certificate = pki.CustSign;
                bankClient.ChannelFactory.Credentials.ClientCertificate.Certificate = pki.CustSign;
                bankClient.ClientCredentials.ServiceCertificate.DefaultCertificate = pki.BankSign;
                bankClient.ClientCredentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.None;
                // Contract-level protection is signing only. The application payload gets its own
                // XML encryption below, separate from the SOAP security layer.
                bankClient.Endpoint.Contract.ProtectionLevel = ProtectionLevel.Sign;
                reqHeader.SenderId = customerId;
                reqHeader.RequestId = requestId;
                reqHeader.Timestamp = dTReqTimestamp;
                reqHeader.Language = "EN";
                reqHeader.UserAgent = "Dalrodex Software";
                reqHeader.ReceiverId = "Danske Bank";
                downloadFileListReq.RequestHeader = reqHeader;
                // The request root is bxd:ApplicationRequest. Its children are appended in a fixed
                // order: CustomerId, Command, Timestamp, optional StartDate/EndDate, optional
                // Status, Environment, SoftwareId and optional FileType.
                XmlDocument ReqXmlDoc = new XmlDocument();
                ReqXmlDoc.CreateXmlDeclaration("1.0", string.Empty, string.Empty);
                XmlElement xmlRoot = ReqXmlDoc.CreateElement("bxd", "ApplicationRequest", "http://bxd.fi/xmldata/");
                ReqXmlDoc.AppendChild(xmlRoot);
                xmlRoot.SetAttribute("xmlns:bxd", "http://bxd.fi/xmldata/");
                XmlElement ReqXml = ReqXmlDoc.CreateElement("bxd", "CustomerId", "http://bxd.fi/xmldata/");
                ReqXml.InnerText = customerId;
                xmlRoot.AppendChild(ReqXml);
                ReqXml = ReqXmlDoc.CreateElement("bxd", "Command", "http://bxd.fi/xmldata/");
                ReqXml.InnerText = "DownloadFileList";
                xmlRoot.AppendChild(ReqXml);
                ReqXml = ReqXmlDoc.CreateElement("bxd", "Timestamp", "http://bxd.fi/xmldata/");
                ReqXml.InnerText = timeStamp;
                xmlRoot.AppendChild(ReqXml);
                // The dates are sent only as a pair; if either one is empty, neither element is
                // added. The strings are passed through unchanged, with no format check.
                if (!startDate.Equals("") && !endDate.Equals(""))
                {
                    ReqXml = ReqXmlDoc.CreateElement("bxd", "StartDate", "http://bxd.fi/xmldata/");
                    ReqXml.InnerText = startDate;
                    xmlRoot.AppendChild(ReqXml);
                    ReqXml = ReqXmlDoc.CreateElement("bxd", "EndDate", "http://bxd.fi/xmldata/");
                    ReqXml.InnerText = endDate;
                    xmlRoot.AppendChild(ReqXml);
                }
                if (!status.Equals(""))
                {
                    ReqXml = ReqXmlDoc.CreateElement("bxd", "Status", "http://bxd.fi/xmldata/");
                    ReqXml.InnerText = status;
                    xmlRoot.AppendChild(ReqXml);
                }
                ReqXml = ReqXmlDoc.CreateElement("bxd", "Environment", "http://bxd.fi/xmldata/");
                ReqXml.InnerText = "PRODUCTION";
                xmlRoot.AppendChild(ReqXml);
                ReqXml = ReqXmlDoc.CreateElement("bxd", "SoftwareId", "http://bxd.fi/xmldata/");
                ReqXml.InnerText = softwareId + version;
                xmlRoot.AppendChild(ReqXml);
                if (!fileType.Equals(""))
                {
                    ReqXml = ReqXmlDoc.CreateElement("bxd", "FileType", "http://bxd.fi/xmldata/");
                    ReqXml.InnerText = fileType;
                    xmlRoot.AppendChild(ReqXml);
                }

                // The root is copied into a separate document and signed there. The encrypted
                // plaintext therefore carries the enveloped signature, while ReqXmlDoc keeps its
                // unsigned root until ReplaceElement swaps it out.
                XmlDocument XmlDocForEncrypt = new XmlDocument();
                XmlDocForEncrypt.LoadXml(xmlRoot.OuterXml);
                SignXml(XmlDocForEncrypt, pki.CustSign);
                TripleDESCryptoServiceProvider tDESkey = null;
                // A newly constructed TripleDESCryptoServiceProvider comes with a random key and
                // IV, so each request is encrypted under its own session key.
                tDESkey = new TripleDESCryptoServiceProvider();
                EncryptedXml encryptedXml = new EncryptedXml();
                // Passing false encrypts the whole element, tags included, rather than only its
                // content. This matches the #Element type set on encryptedData next.
                byte[] encryptedElement = encryptedXml.EncryptData(XmlDocForEncrypt.DocumentElement, tDESkey, false);
                EncryptedData encryptedData = new EncryptedData();
                encryptedData.Type = "http://www.w3.org/2001/04/xmlenc#Element";
                encryptedData.EncryptionMethod = new EncryptionMethod("http://www.w3.org/2001/04/xmlenc#tripledes-cbc");
                EncryptedKey encryptedKey = new EncryptedKey();
                RSACryptoServiceProvider RSAPub = (RSACryptoServiceProvider)pki.BankEncr.PublicKey.Key;
                // The session key is wrapped with the bank's encryption public key. The false
                // argument selects PKCS#1 v1.5 padding instead of OAEP, which matches the rsa-1_5
                // method URI set below.
                byte[] encryptedSymmetricKey = EncryptedXml.EncryptKey(tDESkey.Key, RSAPub, false);
                encryptedKey.CipherData = new CipherData(encryptedSymmetricKey);
                encryptedKey.EncryptionMethod = new EncryptionMethod("http://www.w3.org/2001/04/xmlenc#rsa-1_5");
                encryptedData.KeyInfo.AddClause(new KeyInfoEncryptedKey(encryptedKey));
                encryptedData.KeyInfo = new KeyInfo();
                // The bank certificate goes into the EncryptedKey's KeyInfo, telling the receiver
                // which of its keys unwraps the session key.
                KeyInfoX509Data keyInfSertData = new KeyInfoX509Data(pki.BankEncr);
                encryptedKey.KeyInfo.AddClause(keyInfSertData);
                encryptedData.KeyInfo.AddClause(new KeyInfoEncryptedKey(encryptedKey));
                encryptedData.CipherData.CipherValue = encryptedElement;
                // Because content is false, the whole document root is replaced by the
                // EncryptedData element, so ReqXmlDoc now serializes to just the encrypted
                // envelope.
                EncryptedXml.ReplaceElement(xmlRoot, encryptedData, false);
                xmlRoot.SetAttribute("xmlns:xenc", "http://www.w3.org/2001/04/xmlenc#");
                logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + string.Format("Communication with Danske Bank started (DownloadFileList)"));
                // The serialized encrypted document travels as UTF-8 bytes in the
                // ApplicationRequest field of the SOAP message.
                byte[] encodedBytes = Encoding.UTF8.GetBytes(ReqXmlDoc.OuterXml);
                downloadFileListReq.ApplicationRequest = encodedBytes;
                // This is a synchronous call. Transport or WS-Security failures throw here and
                // reach the catch, which returns an <error> document.
                CorporateFileService.DownloadFileListResponse downloadFileListRes = bankClient.downloadFileList(downloadFileListReq);
                bankClient.Close();
                logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + string.Format("Communication with Danske Bank ended (DownloadFileList)"));
                // Only response code "00" is treated as success. Any other code is returned as
                // <error>code - text</error> built from the response header.
                if (downloadFileListRes.ResponseHeader.ResponseCode.Equals("00"))
                {
                    XmlDocument doc = new XmlDocument();
                    // Whitespace is preserved so the decrypted content keeps the exact form the
                    // bank signed; normalising it could change the digest and make verification
                    // fail.
                    doc.PreserveWhitespace = true;
                    doc.LoadXml(Encoding.UTF8.GetString(downloadFileListRes.ApplicationResponse));
                    EncryptedXml exml = new EncryptedXml(doc);
                    // No key is passed here, so EncryptedXml must resolve the decryption key from
                    // the EncryptedKey information in the document itself. If the key cannot be
                    // resolved, the call throws into the catch.
                    exml.DecryptDocument();
                    RSACryptoServiceProvider RSAResPub = (RSACryptoServiceProvider)pki.BankSign.PublicKey.Key;

                    // The signature is checked only after decryption because it lies inside the
                    // encrypted payload, and it is checked with the bank's signing key.
                    if (VerifyXmlSign(doc, RSAResPub) == true)
                    {
                        // Takes the first FileDescriptors element. If there is none,
                        // transactionContent is null and the next line throws, which the catch
                        // turns into an error document.
                        XmlElement transactionContent = doc.GetElementsByTagName("FileDescriptors")[0] as XmlElement;
                        // OuterXml is read before LoadXml runs, so reloading the same document
                        // leaves FileDescriptors as the root of the returned document.
                        doc.LoadXml(transactionContent.OuterXml);
                        return doc;
                    }
                    else
                    {
                        XmlDocument xmldocVeri = new XmlDocument();
                        xmldocVeri.LoadXml("<error>signature verification failed.</error>");
                        logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + "EDIWS DownloadFileList ended");
                        return xmldocVeri;
                    }
                }
                else
                {
                    var error = downloadFileListRes.ResponseHeader.ResponseCode + " - " + downloadFileListRes.ResponseHeader.ResponseText;

                    XmlDocument xmldoc = new XmlDocument();
                    xmldoc.LoadXml("<error>" + error + "</error>");
                    logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + "EDIWS DownloadFileList ended");
                    return xmldoc;
                }


            }
            catch (Exception ex)
            {
                // Exceptions thrown inside the try are reported only through the returned
                // <error>message</error> document and are never rethrown.
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml("<error>" + ex.Message + "</error>");
                logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + "EDIWS DownloadFileList ended with catched exception");
                return xmldoc;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Fetches files by reference. The result is the decompressed XML file, the decompressed
        /// text wrapped in a Content element, or an &lt;error&gt; document.
        /// </summary>
        public XmlDocument DownloadFile(ref XmlDocument certXml, string customerId, string fileReferenceStr, bool xml = true, string serviceId = "", string path = "")
        {
            logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + "EDIWS DownloadFile started");
            try
            {
                // Unlike DownloadFileList, path loading and client setup happen inside the try
                // here, so failures in them also come back as <error> documents.
                string initiateKeyPath = string.Empty;
                if (path.Replace(" ", "") != "")
                {
                    initiateKeyPath = Path.Combine(path, customerId + @".xml");
                    certXml.Load(initiateKeyPath);
                }
                // Splits on commas only, without trimming. "a,b" gives two FileReference elements,
                // "a, b" sends " b", and an empty string sends one empty reference.
                string[] fileReferences = fileReferenceStr.Split(',');
                CustomBinding binding = CreateMutualDualCertificateBinding();
                EndpointAddress bankEndpointAddress = new EndpointAddress(DBWSUrl);
                CorporateFileService.CorporateFileServicePortTypeClient bankClient = new CorporateFileService.CorporateFileServicePortTypeClient(binding, bankEndpointAddress);
                CorporateFileService.DownloadFileRequest downloadFileReq = new CorporateFileService.DownloadFileRequest();
                CorporateFileService.RequestHeader reqHeader = new CorporateFileService.RequestHeader();
                CorporateFileService.ResponseHeader resHeader = new CorporateFileService.ResponseHeader();
                // Certificate setup, request header and request id follow the same steps as in
                // DownloadFileList.
                PKIWS pki = new PKIWS(ref logBuilder);
                DateTime dTReqTimestamp = DateTime.UtcNow;
                string timeStamp = dTReqTimestamp.ToString("o");
                string requestId = DateTime.Now.DayOfYear.ToString() + DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString();
                pki.Init(ref certXml, initiateKeyPath, customerId);
                bankClient.ClientCredentials.ClientCertificate.Certificate = pki.CustSign;
                bankClient.ChannelFactory.Credentials.ClientCertificate.Certificate = pki.CustSign;
                bankClient.ClientCredentials.ServiceCertificate.DefaultCertificate = pki.BankSign;
                bankClient.ClientCredentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.None;
                bankClient.Endpoint.Contract.ProtectionLevel = ProtectionLevel.Sign;
                reqHeader.SenderId = customerId;
                reqHeader.RequestId = requestId;
                reqHeader.Timestamp = dTReqTimestamp;
                reqHeader.Language = "EN";
                reqHeader.UserAgent = "Dalrodex Software";
                reqHeader.ReceiverId = "Danske Bank";
                downloadFileReq.RequestHeader = reqHeader;
                XmlDocument ReqXmlDoc = new XmlDocument();
                ReqXmlDoc.CreateXmlDeclaration("1.0", string.Empty, string.Empty);
                XmlElement xmlRoot = ReqXmlDoc.CreateElement("bxd", "ApplicationRequest", "http://bxd.fi/xmldata/");
                ReqXmlDoc.AppendChild(xmlRoot);
                xmlRoot.SetAttribute("xmlns:bxd", "http://bxd.fi/xmldata/");
                XmlElement ReqXml = ReqXmlDoc.CreateElement("bxd", "CustomerId", "http://bxd.fi/xmldata/");
                ReqXml.InnerText = customerId;
                xmlRoot.AppendChild(ReqXml);
                ReqXml = ReqXmlDoc.CreateElement("bxd", "Command", "http://bxd.fi/xmldata/");
                ReqXml.InnerText = "DownLoadFile";
                xmlRoot.AppendChild(ReqXml);
                ReqXml = ReqXmlDoc.CreateElement("bxd", "Timestamp", "http://bxd.fi/xmldata/");
                ReqXml.InnerText = timeStamp;
                xmlRoot.AppendChild(ReqXml);
                // ServiceId is added only when given, and it sits between Timestamp and
                // Environment.
                if (!serviceId.Equals(""))
                {
                    ReqXml = ReqXmlDoc.CreateElement("bxd", "ServiceId", "http://bxd.fi/xmldata/");
                    ReqXml.InnerText = serviceId;
                    xmlRoot.AppendChild(ReqXml);
                }
                ReqXml = ReqXmlDoc.CreateElement("bxd", "Environment", "http://bxd.fi/xmldata/");
                ReqXml.InnerText = "PRODUCTION";
                xmlRoot.AppendChild(ReqXml);
                // All references are gathered under one FileReferences element, which is appended
                // to the root after its children are filled in.
                ReqXml = ReqXmlDoc.CreateElement("bxd", "FileReferences", "http://bxd.fi/xmldata/");

                for (int i = 0; i < fileReferences.Length; i++)
                {
                    XmlElement Req = ReqXmlDoc.CreateElement("bxd", "FileReference", "http://bxd.fi/xmldata/");
                    Req.InnerText = fileReferences[i];
                    ReqXml.AppendChild(Req);
                }
                xmlRoot.AppendChild(ReqXml);

                // Compression with the GZIP method is requested, so the Content element of the
                // reply is gunzipped below.
                ReqXml = ReqXmlDoc.CreateElement("bxd", "Compression", "http://bxd.fi/xmldata/");
                ReqXml.InnerText = "true";
                xmlRoot.AppendChild(ReqXml);
                ReqXml = ReqXmlDoc.CreateElement("bxd", "CompressionMethod", "http://bxd.fi/xmldata/");
                ReqXml.InnerText = "GZIP";
                xmlRoot.AppendChild(ReqXml);
                ReqXml = ReqXmlDoc.CreateElement("bxd", "SoftwareId", "http://bxd.fi/xmldata/");
                ReqXml.InnerText = softwareId + version;
                xmlRoot.AppendChild(ReqXml);
                // Signing, session-key encryption and envelope replacement repeat the
                // DownloadFileList sequence unchanged.
                XmlDocument XmlDocForEncrypt = new XmlDocument();
                XmlDocForEncrypt.LoadXml(xmlRoot.OuterXml);
                SignXml(XmlDocForEncrypt, pki.CustSign);
                TripleDESCryptoServiceProvider tDESkey = null;
                tDESkey = new TripleDESCryptoServiceProvider();
                EncryptedXml encryptedXml = new EncryptedXml();
                byte[] encryptedElement = encryptedXml.EncryptData(XmlDocForEncrypt.DocumentElement, tDESkey, false);
                EncryptedData encryptedData = new EncryptedData();
                encryptedData.Type = "http://www.w3.org/2001/04/xmlenc#Element";
                encryptedData.EncryptionMethod = new EncryptionMethod("http://www.w3.org/2001/04/xmlenc#tripledes-cbc");
                EncryptedKey encryptedKey = new EncryptedKey();
                RSACryptoServiceProvider RSAPub = (RSACryptoServiceProvider)pki.BankEncr.PublicKey.Key;
                byte[] encryptedSymmetricKey = EncryptedXml.EncryptKey(tDESkey.Key, RSAPub, false);
                encryptedKey.CipherData = new CipherData(encryptedSymmetricKey);
                encryptedKey.EncryptionMethod = new EncryptionMethod("http://www.w3.org/2001/04/xmlenc#rsa-1_5");
                encryptedData.KeyInfo.AddClause(new KeyInfoEncryptedKey(encryptedKey));
                encryptedData.KeyInfo = new KeyInfo();
                KeyInfoX509Data keyInfSertData = new KeyInfoX509Data(pki.BankEncr);
                encryptedKey.KeyInfo.AddClause(keyInfSertData);
                encryptedData.KeyInfo.AddClause(new KeyInfoEncryptedKey(encryptedKey));
                encryptedData.CipherData.CipherValue = encryptedElement;
                EncryptedXml.ReplaceElement(xmlRoot, encryptedData, false);
                xmlRoot.SetAttribute("xmlns:xenc", "http://www.w3.org/2001/04/xmlenc#");
                logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + string.Format("Communication with Danske Bank started (DownloadFile)"));
                byte[] encodedBytes = Encoding.UTF8.GetBytes(ReqXmlDoc.OuterXml);
                downloadFileReq.ApplicationRequest = encodedBytes;
                CorporateFileService.DownloadFileResponse downloadFileRes = bankClient.downloadFile(downloadFileReq);
                bankClient.Close();
                logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + string.Format("Communication with Danske Bank ended (DownloadFile)"));
                if (downloadFileRes.ResponseHeader.ResponseCode.Equals("00"))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.PreserveWhitespace = true;
                    doc.LoadXml(Encoding.UTF8.GetString(downloadFileRes.ApplicationResponse));
                    EncryptedXml exml = new EncryptedXml(doc);
                    exml.DecryptDocument();
                    RSACryptoServiceProvider RSAResPub = (RSACryptoServiceProvider)pki.BankSign.PublicKey.Key;

                    if (VerifyXmlSign(doc, RSAResPub) == true)
                    {
                        // Content holds the base64 of the gzipped file. If the element is missing,
                        // the null reference throws and the catch returns an error document.
                        XmlElement transactionContent = doc.GetElementsByTagName("Content")[0] as XmlElement;
                        byte[] deCompValue;
                        // The xml flag decides both which decompressor runs and how the result is
                        // returned. Both decompressors yield the same bytes.
                        if (xml)
                            deCompValue = DeCompress(Convert.FromBase64String(transactionContent.InnerText));
                        else
                            deCompValue = DeCompressTxt(Convert.FromBase64String(transactionContent.InnerText));
                        // XML mode decodes the bytes as UTF-8 and replaces doc with the downloaded
                        // file itself. It throws into the catch if the file is not well-formed
                        // XML.
                        if (xml)
                            doc.LoadXml(Encoding.UTF8.GetString(deCompValue));
                        else
                        {
                            // Text mode decodes with ISO-8859-1, where each byte becomes one
                            // character. The returned document's root is the Content element
                            // holding that text.
                            transactionContent.InnerText = Encoding.GetEncoding("iso-8859-1").GetString(deCompValue);
                            doc.LoadXml(transactionContent.OuterXml);
                        }

                        logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + "EDIWS DownloadFile ended");
                        return doc;
                    }
                    else
                    {
                        XmlDocument xmldocVeri = new XmlDocument();
                        xmldocVeri.LoadXml("<error>signature verification failed</error>");
                        logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + "EDIWS DownloadFile ended");
                        return xmldocVeri;
                    }
                }
                else
                {
                    var error = downloadFileRes.ResponseHeader.ResponseCode + " - " + downloadFileRes.ResponseHeader.ResponseText;

                    XmlDocument xmldoc = new XmlDocument();
                    xmldoc.LoadXml("<error>" + error + "</error>");
                    logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + "EDIWS DownloadFile ended");
                    return xmldoc;
                }
            }
            catch (Exception ex)
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml("<error>" + ex.Message + "</error>");
                logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + "EDIWS DownloadFile ended with catched exception");
                return xmldoc;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Sends file to the bank and returns the first ResponseCode element of the decrypted
        /// reply, or an &lt;error&gt; document.
        /// </summary>
        public XmlDocument UploadFile(ref XmlDocument certXml, string customerId, XmlDocument file, string fileReference = "", string fileType = "", string path = "")
        {
            logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + "EDIWS UploadFile started");
            try
            {
                string initiateKeyPath = string.Empty;
                // Only the empty string counts as no path here. Unlike the download methods, a
                // path made of spaces still triggers loading <path>/<customerId>.xml.
                if (path != "")
                {
                    initiateKeyPath = Path.Combine(path, customerId + @".xml");
                    certXml.Load(initiateKeyPath);
                }
                CustomBinding binding = CreateMutualDualCertificateBinding();
                EndpointAddress bankEndpointAddress = new EndpointAddress(DBWSUrl);
                CorporateFileService.CorporateFileServicePortTypeClient bankClient = new CorporateFileService.CorporateFileServicePortTypeClient(binding, bankEndpointAddress);
                CorporateFileService.UploadFileRequest uploadFileReq = new CorporateFileService.UploadFileRequest();
                CorporateFileService.RequestHeader reqHeader = new CorporateFileService.RequestHeader();
                CorporateFileService.ResponseHeader resHeader = new CorporateFileService.ResponseHeader();
                PKIWS pki = new PKIWS(ref logBuilder);
                DateTime dTReqTimestamp = DateTime.UtcNow;
                string timeStamp = dTReqTimestamp.ToString("o");
                string requestId = DateTime.Now.DayOfYear.ToString() + DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString();
                pki.Init(ref certXml, initiateKeyPath, customerId);
                bankClient.ClientCredentials.ClientCertificate.Certificate = pki.CustSign;
                bankClient.ChannelFactory.Credentials.ClientCertificate.Certificate = pki.CustSign;
                bankClient.ClientCredentials.ServiceCertificate.DefaultCertificate = pki.BankSign;
                bankClient.ClientCredentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.None;
                bankClient.Endpoint.Contract.ProtectionLevel = ProtectionLevel.Sign;
                reqHeader.SenderId = customerId;
                reqHeader.RequestId = requestId;
                reqHeader.Timestamp = dTReqTimestamp;
                reqHeader.Language = "EN";
                reqHeader.UserAgent = "Dalrodex Software";
                reqHeader.ReceiverId = "Danske Bank";
                uploadFileReq.RequestHeader = reqHeader;
                XmlDocument ReqXmlDoc = new XmlDocument();
                ReqXmlDoc.CreateXmlDeclaration("1.0", string.Empty, string.Empty);
                XmlElement xmlRoot = ReqXmlDoc.CreateElement("bxd", "ApplicationRequest", "http://bxd.fi/xmldata/");
                ReqXmlDoc.AppendChild(xmlRoot);
                xmlRoot.SetAttribute("xmlns:bxd", "http://bxd.fi/xmldata/");
                XmlElement ReqXml = ReqXmlDoc.CreateElement("bxd", "CustomerId", "http://bxd.fi/xmldata/");
                ReqXml.InnerText = customerId;
                xmlRoot.AppendChild(ReqXml);
                ReqXml = ReqXmlDoc.CreateElement("bxd", "Command", "http://bxd.fi/xmldata/");
                ReqXml.InnerText = "UpLoadFile";
                xmlRoot.AppendChild(ReqXml);
                ReqXml = ReqXmlDoc.CreateElement("bxd", "Timestamp", "http://bxd.fi/xmldata/");
                ReqXml.InnerText = timeStamp;
                xmlRoot.AppendChild(ReqXml);
                ReqXml = ReqXmlDoc.CreateElement("bxd", "Environment", "http://bxd.fi/xmldata/");
                ReqXml.InnerText = "PRODUCTION";
                xmlRoot.AppendChild(ReqXml);
                // A FileReferences element with a single FileReference child is added only when
                // fileReference is non-empty.
                if (fileReference != "")
                {
                    ReqXml = ReqXmlDoc.CreateElement("bxd", "FileReferences", "http://bxd.fi/xmldata/");
                    XmlElement xmlReq = ReqXmlDoc.CreateElement("bxd", "FileReference", "http://bxd.fi/xmldata/");
                    xmlReq.InnerText = fileReference;
                    ReqXml.AppendChild(xmlReq);
                    xmlRoot.AppendChild(ReqXml);
                }
                ReqXml = ReqXmlDoc.CreateElement("bxd", "Compression", "http://bxd.fi/xmldata/");
                ReqXml.InnerText = "true";
                xmlRoot.AppendChild(ReqXml);
                ReqXml = ReqXmlDoc.CreateElement("bxd", "CompressionMethod", "http://bxd.fi/xmldata/");
                ReqXml.InnerText = "GZIP";
                xmlRoot.AppendChild(ReqXml);
                ReqXml = ReqXmlDoc.CreateElement("bxd", "SoftwareId", "http://bxd.fi/xmldata/");
                ReqXml.InnerText = softwareId + version;
                xmlRoot.AppendChild(ReqXml);
                // With a file type, the whole document including its markup is sent. Without one,
                // only the root's InnerText is compressed and sent, which is the concatenated text
                // of all its descendants.
                if (!fileType.Equals(string.Empty))
                {
                    ReqXml = ReqXmlDoc.CreateElement("bxd", "FileType", "http://bxd.fi/xmldata/");
                    ReqXml.InnerText = fileType;
                    xmlRoot.AppendChild(ReqXml);
                    ReqXml = ReqXmlDoc.CreateElement("bxd", "Content", "http://bxd.fi/xmldata/");
                    // Content is the UTF-8 bytes, gzipped by Compress and then base64-encoded. If
                    // Compress fails it returns null, Convert.ToBase64String throws, and the catch
                    // below handles it.
                    ReqXml.InnerText = Convert.ToBase64String(Compress(System.Text.Encoding.UTF8.GetBytes(file.OuterXml)));
                    xmlRoot.AppendChild(ReqXml);
                }
                else
                {
                    ReqXml = ReqXmlDoc.CreateElement("bxd", "Content", "http://bxd.fi/xmldata/");
                    ReqXml.InnerText = Convert.ToBase64String(Compress(System.Text.Encoding.UTF8.GetBytes(file.DocumentElement.InnerText)));
                    xmlRoot.AppendChild(ReqXml);
                }
                XmlDocument XmlDocForEncrypt = new XmlDocument();
                XmlDocForEncrypt.LoadXml(xmlRoot.OuterXml);
                // The signed copy carries the Content element, so the uploaded file is covered by
                // both the signature and the encryption.
                SignXml(XmlDocForEncrypt, pki.CustSign);
                TripleDESCryptoServiceProvider tDESkey = null;
                tDESkey = new TripleDESCryptoServiceProvider();
                EncryptedXml encryptedXml = new EncryptedXml();
                byte[] encryptedElement = encryptedXml.EncryptData(XmlDocForEncrypt.DocumentElement, tDESkey, false);
                EncryptedData encryptedData = new EncryptedData();
                encryptedData.Type = "http://www.w3.org/2001/04/xmlenc#Element";
                encryptedData.EncryptionMethod = new EncryptionMethod("http://www.w3.org/2001/04/xmlenc#tripledes-cbc");
                EncryptedKey encryptedKey = new EncryptedKey();
                RSACryptoServiceProvider RSAPub = (RSACryptoServiceProvider)pki.BankEncr.PublicKey.Key;
                byte[] encryptedSymmetricKey = EncryptedXml.EncryptKey(tDESkey.Key, RSAPub, false);
                encryptedKey.CipherData = new CipherData(encryptedSymmetricKey);
                encryptedKey.EncryptionMethod = new EncryptionMethod("http://www.w3.org/2001/04/xmlenc#rsa-1_5");
                encryptedData.KeyInfo.AddClause(new KeyInfoEncryptedKey(encryptedKey));
                encryptedData.KeyInfo = new KeyInfo();
                KeyInfoX509Data keyInfSertData = new KeyInfoX509Data(pki.BankEncr);
                encryptedKey.KeyInfo.AddClause(keyInfSertData);
                encryptedData.KeyInfo.AddClause(new KeyInfoEncryptedKey(encryptedKey));
                encryptedData.CipherData.CipherValue = encryptedElement;
                EncryptedXml.ReplaceElement(xmlRoot, encryptedData, false);
                xmlRoot.SetAttribute("xmlns:xenc", "http://www.w3.org/2001/04/xmlenc#");
                logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + string.Format("Communication with Danske Bank started (UploadFile)"));
                byte[] encodedBytes = Encoding.UTF8.GetBytes(ReqXmlDoc.OuterXml);
                uploadFileReq.ApplicationRequest = encodedBytes;
                CorporateFileService.UploadFileResponse uploadFileRes = bankClient.uploadFile(uploadFileReq);
                bankClient.Close();
                logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + string.Format("Communication with Danske Bank ended (UploadFile)"));

                if (uploadFileRes.ResponseHeader.ResponseCode.Equals("00"))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.PreserveWhitespace = true;

                    doc.LoadXml(Encoding.UTF8.GetString(uploadFileRes.ApplicationResponse));
                    EncryptedXml exml = new EncryptedXml(doc);
                    exml.DecryptDocument();
                    RSACryptoServiceProvider RSAResPub = (RSACryptoServiceProvider)pki.BankSign.PublicKey.Key;
                    if (VerifyXmlSign(doc, RSAResPub) == true)
                    {
                        // Returns only the first ResponseCode element of the verified reply, as
                        // its own document.
                        XmlElement transactionContent = doc.GetElementsByTagName("ResponseCode")[0] as XmlElement;
                        doc.LoadXml(transactionContent.OuterXml);
                        logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + "EDIWS UploadFile ended");
                        return doc;
                    }
                    else
                    {
                        XmlDocument xmldocVeri = new XmlDocument();
                        xmldocVeri.LoadXml("<error>signature verification failed</error>");
                        logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + "EDIWS UploadFile ended");
                        return xmldocVeri;
                    }
                }
                else
                {
                    var error = uploadFileRes.ResponseHeader.ResponseCode + " - " + uploadFileRes.ResponseHeader.ResponseText;

                    XmlDocument xmldoc = new XmlDocument();
                    xmldoc.LoadXml("<error>" + error + "</error>");
                    logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + "EDIWS UploadFile ended");
                    return xmldoc;
                }

            }
            catch (Exception ex)
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml("<error>" + ex.Message + "</error>");
                logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + "EDIWS UploadFile ended with catched exception");
                return xmldoc;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Wraps the accumulated log text in a logEntry element. The builder is not cleared, so
        /// repeated calls return an ever-growing log.
        /// </summary>
        public XmlDocument GetLogEntry()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<logEntry>" + logBuilder.ToString() + "</logEntry>");
            return doc;
        }

        /// <summary>
        /// Appends the log to a file named after the current culture's short date, in the folder
        /// returned by GetDirectoryPath. It then clears the builder so the same lines are not
        /// written twice.
        /// </summary>
        void SaveLog()
        {
            string path = GetDirectoryPath() + "\\" + DateTime.Now.ToShortDateString() + ".txt";
            File.AppendAllText(path, logBuilder.ToString());
            logBuilder.Clear();
        }

        /// <summary>
        /// Builds the path from the all-users application data folder plus a fixed subfolder,
        /// creating the subfolder on first use.
        /// </summary>
        string GetDirectoryPath()
        {
            string strDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Dalrodex";
            if (!Directory.Exists(strDirectoryPath))
                Directory.CreateDirectory(strDirectoryPath);
            return strDirectoryPath;
        }

        /// <summary>
        /// Loads the first element whose qualified name is Signature anywhere in the document and
        /// checks it against the given key only. Without such an element, nodeList[0] is null and
        /// LoadXml throws to the caller's catch.
        /// </summary>
        static bool VerifyXmlSign(XmlDocument Doc, RSA Key)
        {
            SignedXml signedXml = new SignedXml(Doc);

            XmlNodeList nodeList = Doc.GetElementsByTagName("Signature");

            signedXml.LoadXml((XmlElement)nodeList[0]);

            return signedXml.CheckSignature(Key);
        }
        /// <summary>
        /// Stacks the binding in the order WCF requires: message security first, then SOAP 1.1 text
        /// encoding in UTF-8, then HTTPS transport last.
        /// </summary>
        static CustomBinding CreateMutualDualCertificateBinding()
        {
            BindingElementCollection bindingCollection = new BindingElementCollection();
            AsymmetricSecurityBindingElement security = SecurityBindingElement.CreateMutualCertificateDuplexBindingElement(MessageSecurityVersion.WSSecurity11WSTrustFebruary2005WSSecureConversationFebruary2005WSSecurityPolicy11BasicSecurityProfile10);
            // The reply may carry its own serialized signing token. Key derivation is off and the
            // client supplies the key entropy.
            security.AllowSerializedSigningTokenOnReply = true;
            security.SetKeyDerivation(false);
            security.KeyEntropyMode = SecurityKeyEntropyMode.ClientEntropy;
            // Messages are signed before they are encrypted, and no timestamp header is added to
            // the security header.
            security.MessageProtectionOrder = MessageProtectionOrder.SignBeforeEncrypt;
            security.LocalClientSettings.IdentityVerifier = new CustomIdentifier();
            security.SecurityHeaderLayout = SecurityHeaderLayout.Lax;
            security.IncludeTimestamp = false;
            bindingCollection.Add(security);
            TextMessageEncodingBindingElement messageBindingElement = new TextMessageEncodingBindingElement(MessageVersion.Soap11, Encoding.UTF8);
            // A new quota object replaces the defaults, and every quota gets the same size value,
            // 2000000 unless a constructor changed it.
            messageBindingElement.ReaderQuotas = new System.Xml.XmlDictionaryReaderQuotas();
            messageBindingElement.ReaderQuotas.MaxDepth = Convert.ToInt32(maxReceivedMessageSize);
            messageBindingElement.ReaderQuotas.MaxStringContentLength = Convert.ToInt32(maxReceivedMessageSize);
            messageBindingElement.ReaderQuotas.MaxArrayLength = Convert.ToInt32(maxReceivedMessageSize);
            messageBindingElement.ReaderQuotas.MaxBytesPerRead = Convert.ToInt32(maxReceivedMessageSize);
            messageBindingElement.ReaderQuotas.MaxNameTableCharCount = Convert.ToInt32(maxReceivedMessageSize);
            bindingCollection.Add(messageBindingElement);
            // The transport's received-message limit takes the long value directly, while the
            // buffer size needs the int conversion.
            HttpsTransportBindingElement securedtransport = new HttpsTransportBindingElement();
            securedtransport.MaxReceivedMessageSize = maxReceivedMessageSize;
            securedtransport.MaxBufferSize = Convert.ToInt32(maxReceivedMessageSize);
            bindingCollection.Add(securedtransport);
            CustomBinding customBinding = new CustomBinding(bindingCollection);
            // The send timeout is overridden only when some part is positive. For example,
            // TimeSpan(0, 5, 30) gives 5 minutes 30 seconds, and values beyond 59 simply carry
            // over into the next unit.
            if (_hour > 0 || _minutes > 0 || _seconds > 0)
            {
                customBinding.SendTimeout = new TimeSpan(_hour, _minutes, _seconds);
            }
            return customBinding;
        }

        /// <summary>
        /// Builds a second binding with a WS-Security 1.0 / WS-Trust 1.3 profile and a timestamp
        /// header, and it accepts unsecured responses. Unlike the other factory, it does not apply
        /// the static size or timeout settings.
        /// </summary>
        static CustomBinding CreateMutualCertificateBinding()
        {
            BindingElementCollection bindingCollection = new BindingElementCollection();
            SecurityBindingElement security = SecurityBindingElement.CreateMutualCertificateDuplexBindingElement(MessageSecurityVersion.WSSecurity10WSTrust13WSSecureConversation13WSSecurityPolicy12BasicSecurityProfile10);
            security.SetKeyDerivation(false);
            security.KeyEntropyMode = SecurityKeyEntropyMode.ClientEntropy;
            security.LocalClientSettings.IdentityVerifier = new CustomIdentifier();
            security.SecurityHeaderLayout = SecurityHeaderLayout.Lax;
            security.IncludeTimestamp = true;
            security.EnableUnsecuredResponse = true;
            bindingCollection.Add(security);
            TextMessageEncodingBindingElement messageBindingElement = new TextMessageEncodingBindingElement(MessageVersion.Soap11, Encoding.UTF8);
            bindingCollection.Add(messageBindingElement);
            HttpsTransportBindingElement securedtransport = new HttpsTransportBindingElement();
            bindingCollection.Add(securedtransport);
            return new CustomBinding(bindingCollection);
        }
        /// <summary>
        /// Identity verifier installed on the local client settings of both bindings. Identity
        /// lookup is handed to the framework's default verifier, which is created once in the
        /// constructor.
        /// </summary>
        class CustomIdentifier : IdentityVerifier
        {
            private IdentityVerifier defaultVerifier;
            public CustomIdentifier()
            {
                defaultVerifier = IdentityVerifier.CreateDefault();
            }
            public override bool CheckAccess(System.ServiceModel.EndpointIdentity identity, System.IdentityModel.Policy.AuthorizationContext authContext)
            {
                return true;
            }
            public override bool TryGetIdentity(System.ServiceModel.EndpointAddress reference, out System.ServiceModel.EndpointIdentity identity)
            {
                return defaultVerifier.TryGetIdentity(reference, out identity);
            }
        }
        Uri DBWSUrl
        {
            get
            {
                return dbWSUrl;
            }
        }
        /// <summary>
        /// The GZip stream must be closed before ms.ToArray so the final block and trailer are
        /// flushed into ms. Any exception yields null instead of throwing.
        /// </summary>
        static byte[] Compress(byte[] bytData)
        {
            try
            {
                MemoryStream ms = new MemoryStream();
                Stream s = new GZipStream(ms, CompressionMode.Compress);
                s.Write(bytData, 0, bytData.Length);
                s.Close();
                byte[] compressedData = ms.ToArray();
                return compressedData;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Reads the gzip stream in 4096-byte chunks until Read returns 0 and collects the output
        /// in a MemoryStream. Corrupt input makes Read throw to the caller.
        /// </summary>
        static byte[] DeCompress(byte[] bytInput)
        {
            MemoryStream output = new MemoryStream();
            int totalLength = 0;
            byte[] writeData = new byte[4096];
            Stream s2 = new GZipStream(new MemoryStream(bytInput), CompressionMode.Decompress);
            while (true)
            {
                int size = s2.Read(writeData, 0, writeData.Length);
                if (size > 0)
                {
                    totalLength += size;
                    output.Write(writeData, 0, size);
                }
                else
                {
                    break;
                }
            }
            s2.Close();
            return output.ToArray();
        }
        /// <summary>
        /// Decodes each chunk as ISO-8859-1 and re-encodes the whole string the same way. That
        /// encoding maps bytes 0 to 255 one-to-one onto characters, so the result equals the raw
        /// decompressed bytes and a chunk boundary cannot split a character.
        /// </summary>
        static byte[] DeCompressTxt(byte[] bytInput)
        {
            string strOutput = "";
            int totalLength = 0;
            byte[] writeData = new byte[4096];
            Stream s2 = new GZipStream(new MemoryStream(bytInput), CompressionMode.Decompress);
            while (true)
            {

                int size = s2.Read(writeData, 0, writeData.Length);
                if (size > 0)
                {
                    totalLength += size;
                    strOutput += Encoding.GetEncoding("iso-8859-1").GetString(writeData, 0, size);
                }
                else
                {
                    break;
                }
            }
            s2.Close();
            return System.Text.Encoding.GetEncoding("iso-8859-1").GetBytes(strOutput);
        }
        /// <summary>
        /// Adds an enveloped signature over the whole document. The empty reference URI selects the
        /// document, the enveloped transform removes the signature itself from the digest, and
        /// exclusive canonicalization applies to both the reference and SignedInfo.
        /// </summary>
        void SignXml(XmlDocument Doc, X509Certificate2 signX509Certificate)
        {
            // The certificate's private key must be an RSACryptoServiceProvider. Otherwise Key is
            // null and ComputeSignature throws, which the calling operation's catch reports as an
            // error document.
            RSACryptoServiceProvider Key = signX509Certificate.PrivateKey as RSACryptoServiceProvider;
            SignedXml signedXml2 = new SignedXml(Doc);
            signedXml2.SigningKey = Key;
            signedXml2.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
            Reference reference = new Reference();
            reference.Uri = "";
            XmlDsigEnvelopedSignatureTransform env = new XmlDsigEnvelopedSignatureTransform();
            reference.AddTransform(env);
            Transform c14 = new XmlDsigExcC14NTransform();
            reference.AddTransform(c14);
            signedXml2.AddReference(reference);
            KeyInfo keyinfo = new KeyInfo();
            KeyInfoX509Data kdata = new KeyInfoX509Data();
            // KeyInfo carries both the certificate itself and its issuer with serial number, so
            // the receiver can identify the signing key either way.
            kdata.AddCertificate(signX509Certificate);
            kdata.AddIssuerSerial(signX509Certificate.Issuer, signX509Certificate.GetSerialNumberString());
            keyinfo.AddClause(kdata);
            signedXml2.KeyInfo = keyinfo;
            signedXml2.ComputeSignature();
            XmlElement xmlDigitalSignature = signedXml2.GetXml();
            // The signature element comes from SignedXml's own document, so it is imported into
            // Doc before being appended as the root's last child.
            Doc.DocumentElement.AppendChild(Doc.ImportNode(xmlDigitalSignature, true));
        }
    }
}
