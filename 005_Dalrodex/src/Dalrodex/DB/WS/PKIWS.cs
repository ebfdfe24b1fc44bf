/*
 * Runs customer certificate enrollment and renewal against a remote PKI web service over SOAP,
 * keeping the certificates in the current user's Windows certificate stores and their serial
 * numbers in an XML settings document. InitiateCert does first-time setup: it finds the root
 * certificate, fetches and verifies the bank certificates, then sends PKCS#10 requests for new
 * customer encryption and signing certificates. Init reloads an existing settings document and
 * renews bank or customer certificates once they are within 90 days of expiry. Each request is
 * built by hand, and the customer part is encrypted to the bank encryption certificate. Each
 * response must carry an XML signature that chains to the bank root before any certificate in it
 * is stored. All steps share the settings document and the certificate fields, and append
 * timestamped lines to a caller-supplied log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Text;
using System.Net.Sockets;
using System.IO;
using System.Security.Cryptography;
using System.Net;
using System.Security;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using CERTENROLLLib;
using System.Security.Cryptography.Xml;
using System.Reflection;
using System.Security.Cryptography.Pkcs;

namespace Dalrodex.DB.WS
{
    /// <summary>
    /// Holds state between calls: the settings document and the six certificate fields are filled
    /// by InitiateCert or Init and then read by the private request builders, so one of those two
    /// must run before any renewal path.
    /// </summary>
    public class PKIWS
    {
        // Class Attributes
        public X509Certificate2 CustRoot { get { return custroot; } }
        /// <summary>
        /// The public properties expose the fields as they stand; until InitiateCert or Init runs,
        /// each returns an empty certificate object, and after a store lookup finds no match it
        /// returns null.
        /// </summary>
        public X509Certificate2 CustEncr { get { return custencr; } }
        public X509Certificate2 CustSign { get { return custsign; } }
        public X509Certificate2 BankRoot { get { return bankroot; } }
        public X509Certificate2 BankEncr { get { return bankencr; } }
        public X509Certificate2 BankSign { get { return banksign; } }
        /// <summary>
        /// The settings document is the single place where serial numbers and the bankcertupdate
        /// date are written by SaveCertInfo; after Init it is the same instance the caller passed
        /// in, so the caller's document changes in place.
        /// </summary>
        XmlDocument xmlDocSettings = new XmlDocument();
        /// <summary>
        /// Starts as an empty certificate, not null, so the null test in CheckBankSignature only
        /// trips after a store lookup has returned null.
        /// </summary>
        X509Certificate2 custroot = new X509Certificate2();
        X509Certificate2 custencr = new X509Certificate2();
        X509Certificate2 custsign = new X509Certificate2();
        X509Certificate2 bankroot = new X509Certificate2();
        X509Certificate2 bankencr = new X509Certificate2();
        X509Certificate2 banksign = new X509Certificate2();

        /// <summary>
        /// Every method appends lines of the form "time - message" here; the builder belongs to the
        /// caller, and this class never clears it.
        /// </summary>
        private StringBuilder logBuilder;
        // Constructor//---------------------------------------------------------------------------------------------
        public PKIWS(ref StringBuilder log)//---------------------------------------------------------------------------------------------
        {
            // Only the reference is kept, so the caller sees log lines as they are appended, even
            // if an exception is thrown later.
            logBuilder = log;
        }
        // Public methods//---------------------------------------------------------------------------------------------
        public Boolean CertInitiated(string customerId, string path)//---------------------------------------------------------------------------------------------
        {
            // Reports whether setup already ran for this customer by checking for
            // "<customerId>.xml" in the given folder.
            Boolean rslt = false;
            // A path that is empty or only spaces returns false without touching the file system
            // or the log; a null path throws here.
            if (path.Replace(" ", "") != "")
            {
                string fileName = Path.Combine(path, customerId + ".xml");
                // For example, path "C:\certs" and customerId "12345" check "C:\certs\12345.xml".
                rslt = System.IO.File.Exists(fileName);
                logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + string.Format("Verified {0} exists for {1} with result {2}", fileName, customerId, rslt));
            }
            return rslt;
        }
        // Public methods//---------------------------------------------------------------------------------------------
        public Boolean VerifyRootCert()
        {
            // GetDBGRoot can install the root from DBGROOT.cer beside the assembly when the store
            // holds none, so this check may also change the Root store.
            X509Certificate2 dbgRoot = GetDBGRoot();
            bool retVal = dbgRoot != null ? true : false;
            logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + string.Format("Verified DBGRoot exists with result {0}", retVal));
            return retVal;
        }
        //---------------------------------------------------------------------------------------------
        public Boolean InitiateCert(ref XmlDocument certXml, string customerId, string pin, string docPathName)//---------------------------------------------------------------------------------------------
        {
            // Logs the Windows account and machine, because the certificates and private keys land
            // in that user's stores.
            logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + string.Format("Initiate Certificate by UserName: {0} - DomainName: {1} - PC: {2}"
                                        , Environment.UserName
                                        , Environment.UserDomainName
                                        , Environment.MachineName));

           
            // The order below matters: the bank root must be known to verify the bank response,
            // and the bank encryption certificate must be loaded before CreateCertificates
            // encrypts the request to it.
            try
            {
                // Root certificates
                bankroot = GetDBGRoot();

                // Starts a fresh settings document whose document element is <settings>;
                // SaveCertInfo appends its nodes under that element, so it must exist before any
                // certificate is saved.
                xmlDocSettings.LoadXml("<settings></settings>");
                
                // Bank certificates
                GetBankCertificates(customerId);
                // GetBankCertificates stores the bank certificates and records their serials but
                // assigns them only to locals, so the fields are filled by looking the serials up
                // again in the personal store.
                bankencr = GetCertificateSn(xmlDocSettings.SelectSingleNode("//bankencr").InnerText);
                banksign = GetCertificateSn(xmlDocSettings.SelectSingleNode("//banksign").InnerText);
                // Create certificates and retrieve their identifiers
                CreateCertificates(customerId, pin);

                // An empty path skips writing to disk; the document still reaches the caller
                // through certXml.
                if (docPathName != "")
                xmlDocSettings.Save(docPathName);
                // Hands the same document instance back, so a later Init call can take it straight
                // from the caller.
                certXml = xmlDocSettings;

                // Any failure in the steps above leaves through the catch below; reaching here
                // means all certificates were fetched, verified and recorded.
                return true;
            }
            catch (Exception ex)
            {
                // The message is logged before rethrowing, so the log records the failure even if
                // the caller does not.
                logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + string.Format("Initiate Certficate stopped with error {0}", ex.Message));
                throw ex;
            }
        }

        // Public Functions//---------------------------------------------------------------------------------------------
        public bool Init(ref XmlDocument certXml, string docPathName, string customerId)//---------------------------------------------------------------------------------------------
        {
            // Becomes true only when a bank refresh actually changes the stored bankcertupdate
            // date, which then forces a customer renewal below.
            bool certRecieved = false;

            // Init expects a document produced by an earlier InitiateCert or Init; docPathName is
            // only logged here, and the document itself arrives through certXml.
            logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + string.Format("Init called"));
            logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + string.Format("Loading {0}", docPathName));

            // The fields and any later SaveCertInfo calls now work on the caller's document
            // instance.
            xmlDocSettings = certXml;
            // All six tags must exist or a plain Exception names the missing one; bankroot is
            // looked up in the trusted Root store, and the other five in the personal store.
            if (xmlDocSettings.SelectSingleNode("//bankroot") != null)
                bankroot = GetCertificateSn(xmlDocSettings.SelectSingleNode("//bankroot").InnerText, true);
            else
                throw new Exception("Bank root certificate tag is not present in settings xml (bankroot).");
            // A tag that is present but whose serial is not in the store, or appears more than
            // once, leaves the field null rather than throwing.
            if (xmlDocSettings.SelectSingleNode("//bankencr") != null)
                bankencr = GetCertificateSn(xmlDocSettings.SelectSingleNode("//bankencr").InnerText);
            else
                throw new Exception("Bank encryption certificate tag is not present in settings xml (bankencr).");
            if (xmlDocSettings.SelectSingleNode("//banksign") != null)
                banksign = GetCertificateSn(xmlDocSettings.SelectSingleNode("//banksign").InnerText);
            else
                throw new Exception("Bank signing certificate tag is not present in settings xml (banksign).");
            if (xmlDocSettings.SelectSingleNode("//custroot") != null)
                custroot = GetCertificateSn(xmlDocSettings.SelectSingleNode("//custroot").InnerText);
            else
                throw new Exception("Customer root certificate tag is not present in settings xml (custroot).");
            if (xmlDocSettings.SelectSingleNode("//custencr") != null)
                custencr = GetCertificateSn(xmlDocSettings.SelectSingleNode("//custencr").InnerText);
            else
                throw new Exception("Customer encryption certificate tag is not present in settings xml (custencr).");
            if (xmlDocSettings.SelectSingleNode("//custsign") != null)
                custsign = GetCertificateSn(xmlDocSettings.SelectSingleNode("//custsign").InnerText);
            else
                throw new Exception("Customer signing certificate tag is not present in settings xml (custsign).");

            // Check & Renew Bank certificates (prepare 90 days in advance)
            if (DateTime.Parse(xmlDocSettings.SelectSingleNode("//bankcertupdate").InnerText).Subtract(TimeSpan.FromDays(90)) < DateTime.Now.Date)
            {
                // Reached when the stored bankcertupdate date minus 90 days falls before today;
                // for example, a stored date 60 days ahead gives a point 30 days in the past, so
                // the bank certificates are fetched again.
                DateTime dt = DateTime.Parse(xmlDocSettings.SelectSingleNode("//bankcertupdate").InnerText);
                // Old log files are pruned only on this bank-refresh path, not on every Init.
                CleanLogs();
                // The response signature is checked against the bankroot field loaded from the
                // settings above.
                GetBankCertificates(customerId);
                bankencr = GetCertificateSn(xmlDocSettings.SelectSingleNode("//bankencr").InnerText);
                banksign = GetCertificateSn(xmlDocSettings.SelectSingleNode("//banksign").InnerText);
                // The new bankcertupdate is the earliest expiry of the three fresh bank
                // certificates, so the date changes only when the bank has issued a new
                // certificate; the same date means nothing changed.
                if (dt != DateTime.Parse(xmlDocSettings.SelectSingleNode("//bankcertupdate").InnerText))
                {
                    // Publishes the updated serials and date back through the ref parameter before
                    // any customer renewal.
                    certXml = xmlDocSettings;
                    certRecieved = true;
                }
            }

            // Check & Renew Customer Certificates (prepare 90 days in advance)
            if (CustSign.NotAfter.Subtract(TimeSpan.FromDays(90)) < DateTime.Now | certRecieved)
            {
                // Runs when CustSign expires within 90 days or the bank certificates changed; for
                // example, a NotAfter 80 days ahead minus 90 days is already past. The
                // non-short-circuit "|" reads CustSign.NotAfter in both cases, so CustSign must be
                // loaded.
                RenewCertificates(customerId);
                
                // A bank-driven renewal is marked with a forcedupdate tag holding today's short
                // date.
                if (certRecieved) //for updating when bank has changed cert serial numbers
                {
                    // The date is written in the current culture's short date format.
                    SaveCertInfo("forcedupdate", DateTime.Now.ToShortDateString());
                }

                // The renewal rewrote custroot, custencr and custsign through SaveCertInfo, so the
                // caller receives those serials.
                certXml = xmlDocSettings;
            }

            // Returns true on every path that does not throw; whether anything changed is only
            // visible through certXml.
            return true;
        }
        //---------------------------------------------------------------------------------------------
        private void CleanLogs()//---------------------------------------------------------------------------------------------
        {
            // Scans the shared application-data folder, creating it if missing.
            DirectoryInfo d = new DirectoryInfo(GetDirectoryPath());
            // Includes subfolders, so any .txt file anywhere under the folder is a candidate.
            FileInfo[] Files = d.GetFiles("*.txt", System.IO.SearchOption.AllDirectories); //Getting txt files     
            logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + "Deleting old log files");

            // The cutoff is 23:59:59 thirty days back; a run on day D deletes files created any
            // time on day D-30 or earlier and keeps those from day D-29 on.
            DateTime toCheck = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59).AddDays(-30);
            // Uses the creation time, so a file that was created long ago but is still being
            // written to is deleted.
            var toDelete = Files.Where(x => x.CreationTime <= toCheck).ToList();
            foreach (FileInfo f in toDelete)
            {
                f.Delete();
            }

        }
        // Private methods

        //---------------------------------------------------------------------------------------------
        private void GetBankCertificates(string customerId)//---------------------------------------------------------------------------------------------
        {
            // Fetches the bank root, encryption and signing certificates, verifies them, stores
            // them and records their serials and the earliest expiry in the settings.
            logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + string.Format("Get {0} bankcertificates", customerId));

            // One UTC timestamp in round-trip "o" format is used for both the header and the
            // request element.
            DateTime ts = DateTime.UtcNow;
            // Parts are not zero-padded; day 45 at 09:05:07 gives "45957".
            string reqId = DateTime.Now.DayOfYear.ToString() + DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString();
            // The root serial is sent as decimal; hex "1A2B" becomes "6699". A serial longer than
            // eight hex digits throws OverflowException here.
            string csn = Convert.ToInt32(bankroot.GetSerialNumberString(), 16).ToString();

            // The same endpoint serves all three operations; only the SOAPAction header and the
            // body element differ.
            Uri url = new Uri("https://businessws.danskebank.com/ra/pkiservice.asmx");
            HttpWebRequest request;
            request = (HttpWebRequest)WebRequest.Create(url);

            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            // SOAP 1.1 expects the action value in double quotes, hence the escaped quotes.
            request.Headers.Add("SOAPAction", "\"GetBankCertificate\"");
            
            XmlDocument soapXml = new XmlDocument();
            // Whitespace is kept, so the serialized output matches what was built exactly.
            soapXml.PreserveWhitespace = true;
            soapXml.CreateXmlDeclaration("1.0", "UTF-8", "");

            // Builds Envelope, Header (empty), Body and GetBankCertificateIn step by step, moving
            // the xEle cursor down a level each time.
            XmlElement xEnv = soapXml.CreateElement("soapenv", "Envelope", "http://schemas.xmlsoap.org/soap/envelope");
            xEnv.SetAttribute("xmlns:pkif", "http://danskebank.dk/PKI/PKIFactoryService");
            xEnv.SetAttribute("xmlns:soapenv", "http://schemas.xmlsoap.org/soap/envelope/");
            soapXml.AppendChild(xEnv);
            // From here xEle always points at the node that the next child is appended to.
            XmlElement xEle = xEnv;

            XmlElement xChd = soapXml.CreateElement("soapenv", "Header", "http://schemas.xmlsoap.org/soap/envelope/");
            xEle.AppendChild(xChd);

            xChd = soapXml.CreateElement("soapenv", "Body", "http://schemas.xmlsoap.org/soap" + "/" + "envelope/");
            xEle.AppendChild(xChd);
            xEle = xChd;

            // xParent keeps the operation element so the request element built below can be
            // attached after the header.
            xChd = soapXml.CreateElement("pkif", "GetBankCertificateIn", "http://danskebank.dk/PKI/PKIFactoryService");
            xEle.AppendChild(xChd);
            XmlElement xParent = xChd;

            xEle = xChd;
            xChd = soapXml.CreateElement("pkif", "RequestHeader", "http://danskebank.dk/PKI/PKIFactoryService");
            xEle.AppendChild(xChd);
            xEle = xChd;

            // SenderId and CustomerId both carry the customer id.
            xChd = soapXml.CreateElement("pkif", "SenderId", "http://danskebank.dk/PKI/PKIFactoryService");
            xChd.InnerText = customerId;
            xEle.AppendChild(xChd);

            xChd = soapXml.CreateElement("pkif", "CustomerId", "http://danskebank.dk/PKI/PKIFactoryService");
            xChd.InnerText = customerId;
            xEle.AppendChild(xChd);

            xChd = soapXml.CreateElement("pkif", "RequestId", "http://danskebank.dk/PKI/PKIFactoryService");
            xChd.InnerText = reqId;
            xEle.AppendChild(xChd);

            xChd = soapXml.CreateElement("pkif", "Timestamp", "http://danskebank.dk/PKI/PKIFactoryService");
            xChd.InnerText = ts.ToString("o");
            xEle.AppendChild(xChd);

            xChd = soapXml.CreateElement("pkif", "InterfaceVersion", "http://danskebank.dk/PKI/PKIFactoryService");
            // The header always declares interface version 1.
            xChd.InnerText = "1";
            xEle.AppendChild(xChd);

            // The request element is built detached with its own namespace declaration and
            // attached to xParent once all its children are in.
            xChd = soapXml.CreateElement("elem", "GetBankCertificateRequest", "http://danskebank.dk/PKI/PKIFactoryService/elements");
            xChd.SetAttribute("xmlns:elem", "http://danskebank.dk/PKI/PKIFactoryService/elements");
            XmlElement xCurr = xChd;

            xChd = soapXml.CreateElement("elem", "BankRootCertificateSerialNo", "http://danskebank.dk/PKI/PKIFactoryService/elements");
            // The decimal root serial from above tells the service which root the client holds.
            xChd.InnerText = csn;
            xCurr.AppendChild(xChd);

            xChd = soapXml.CreateElement("elem", "Timestamp", "http://danskebank.dk/PKI/PKIFactoryService/elements");
            xChd.InnerText = ts.ToString("o");
            xCurr.AppendChild(xChd);

            xChd = soapXml.CreateElement("elem", "RequestId", "http://danskebank.dk/PKI/PKIFactoryService/elements");
            xChd.InnerText = reqId;
            xCurr.AppendChild(xChd);

            xParent.AppendChild(xCurr);

            logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + string.Format("Communication with Danske Bank started (GetBankCertificate)"));

            // The whole envelope is written as UTF-8 and the stream closed before GetResponse,
            // since the request body must be complete before the response is read.
            StreamWriter sw = new StreamWriter(request.GetRequestStream(), Encoding.UTF8);
            sw.Write(soapXml.OuterXml);
            sw.Flush();
            sw.Close();

            WebResponse response;
            response = request.GetResponse();
            XmlDocument responseXml = new XmlDocument();
            responseXml.PreserveWhitespace = true;
            // Whitespace is kept on load because the XML signature digest covers the exact
            // response content; reformatting would make verification fail.
            responseXml.Load(response.GetResponseStream());
            response.Close();

            logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + string.Format("Communication with Danske Bank ended (GetBankCertificate)"));

            XmlNamespaceManager nms = new XmlNamespaceManager(responseXml.NameTable);
            nms.AddNamespace("pkif", "http://danskebank.dk/PKI/PKIFactoryService");
            // This matches by qualified name, so the fault is found only when the response uses
            // the pkif prefix.
            XmlNodeList InnerNodeList = responseXml.GetElementsByTagName("pkif:PKIFactoryServiceFault");
            if (InnerNodeList.Count >= 1) // ERROR Fault Node was identified
            {
                // The leading "//" searches the whole response, not just the fault node; the first
                // ReturnCode and ReturnText found form the message.
                String fe = InnerNodeList.Item(0).SelectSingleNode("//pkif:ReturnCode", nms).InnerText;
                fe += " - " + InnerNodeList.Item(0).SelectSingleNode("//pkif:ReturnText", nms).InnerText;
                throw new Exception(fe);
            }

            // SignedXmlWithId also resolves references to xml:id attributes, which the base class
            // does not look for.
            SignedXmlWithId signedXml = new SignedXmlWithId(responseXml);
            // Matches an unprefixed Signature element only; the first one found is verified.
            XmlNodeList nodeList = responseXml.GetElementsByTagName("Signature");
            if (nodeList.Count <= 0)
            {
                throw new Exception("Verification failed: No Signature was found in the document.");
            }

            signedXml.LoadXml((XmlElement)nodeList[0]);
            // Succeeds only if a certificate in the signature chains to the current bank root and
            // the signature value checks out with its key.
            bool isSigned = CheckBankSignature(signedXml);

            if (isSigned)
            {
                List<DateTime> dates = new List<DateTime>();
                XmlNamespaceManager xmlnsMngr = new XmlNamespaceManager(responseXml.NameTable);
                xmlnsMngr.AddNamespace("pkie", "http://danskebank.dk/PKI/PKIFactoryService/elements");
                // This local shadows the field, so the field keeps the root used to verify this
                // response while the new root is checked and stored.
                X509Certificate2 bankroot = new X509Certificate2(Convert.FromBase64String(responseXml.SelectSingleNode("//pkie:BankRootCert", xmlnsMngr).InnerText));
                // isRoot lets a self-signed root whose only problem is that it is not yet trusted
                // pass verification.
                if (VerifyCertificate(bankroot, null, true))
                {
                    // The root goes to the user's trusted Root store, where GetCertificateSn looks
                    // with trusted set.
                    StoreCertificate(bankroot, true);
                    SaveCertInfo("bankroot", bankroot.SerialNumber);
                    dates.Add(bankroot.NotAfter);
                }
                else
                {
                    throw new Exception("Danske Bank Root certificate could not be verified.");
                }
                // Encryption and signing certificates must build a chain on their own, with no
                // extra store; any chain problem throws inside VerifyCertificate.
                X509Certificate2 bankencr = new X509Certificate2(Convert.FromBase64String(responseXml.SelectSingleNode("//pkie:BankEncryptionCert", xmlnsMngr).InnerText));
                if (VerifyCertificate(bankencr))
                {
                    // Non-root certificates go to the user's personal store, where
                    // GetCertificateSn looks by default.
                    StoreCertificate(bankencr);
                    SaveCertInfo("bankencr", bankencr.SerialNumber);
                    dates.Add(bankencr.NotAfter);
                }
                else
                { throw new Exception("Danske Bank Encryption certificate could not be verified."); }
                X509Certificate2 banksign = new X509Certificate2(Convert.FromBase64String(responseXml.SelectSingleNode("//pkie:BankSigningCert", xmlnsMngr).InnerText));
                if (VerifyCertificate(banksign))
                {
                    StoreCertificate(banksign);
                    SaveCertInfo("banksign", banksign.SerialNumber);
                    dates.Add(banksign.NotAfter);

                    // Written only after all three certificates pass; for example, expiries of 10,
                    // 3 and 5 years ahead record the 3-year one, so the 90-day check in Init fires
                    // before the first bank certificate expires.
                    SaveCertInfo("bankcertupdate", dates.Min(x => x).ToShortDateString());
                }

                else
                { throw new Exception("Danske Bank Signing certificate could not be verified."); }
            }
            else
            {
                throw new Exception("Verification failed: Signature was not valid.");
            }
            // Reached only when all three certificates were verified, stored and recorded.
            logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + string.Format("Bankcertificates retrieved for {0}", customerId));

        }
        //---------------------------------------------------------------------------------------------
        private void CreateCertificates(string customerId, string pin)
        //---------------------------------------------------------------------------------------------
        {
            // Requests new customer encryption and signing certificates, authenticated by the PIN,
            // with the request encrypted to the bank encryption certificate.
            logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + string.Format("Create {0} certificates", customerId));

            DateTime ts = DateTime.UtcNow;
            string tsString = ts.ToString("o");
            // Same unpadded request id scheme as the bank request.
            string reqId = DateTime.Now.DayOfYear.ToString() + DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString();

            Uri url = new Uri("https://businessws.danskebank.com/ra/pkiservice.asmx");
            HttpWebRequest request;
            request = (HttpWebRequest)WebRequest.Create(url);
            
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            // Only the SOAPAction and body element differ from the other two operations.
            request.Headers.Add("SOAPAction", "\"CreateCertificate\"");

            XmlDocument soapXml = new XmlDocument();
            soapXml.PreserveWhitespace = true;
            soapXml.CreateXmlDeclaration("1.0", "UTF-8", "");

            XmlElement xEnv = soapXml.CreateElement("soapenv", "Envelope", "http://schemas.xmlsoap.org/soap/envelope");
            xEnv.SetAttribute("xmlns:pkif", "http://danskebank.dk/PKI/PKIFactoryService");
            xEnv.SetAttribute("xmlns:soapenv", "http://schemas.xmlsoap.org/soap/envelope/");
            soapXml.AppendChild(xEnv);
            XmlElement xEle = xEnv;

            XmlElement xChd = soapXml.CreateElement("soapenv", "Header", "http://schemas.xmlsoap.org/soap/envelope/");
            xEle.AppendChild(xChd);

            xChd = soapXml.CreateElement("soapenv", "Body", "http://schemas.xmlsoap.org/soap" + "/" + "envelope/");
            xEle.AppendChild(xChd);
            xEle = xChd;

            xChd = soapXml.CreateElement("pkif", "CreateCertificateIn", "http://danskebank.dk/PKI/PKIFactoryService");
            xEle.AppendChild(xChd);
            XmlElement xParent = xChd;

            xEle = xChd;
            xChd = soapXml.CreateElement("pkif", "RequestHeader", "http://danskebank.dk/PKI/PKIFactoryService");
            xEle.AppendChild(xChd);
            xEle = xChd;

            xChd = soapXml.CreateElement("pkif", "SenderId", "http://danskebank.dk/PKI/PKIFactoryService");
            xChd.InnerText = customerId;
            xEle.AppendChild(xChd);

            xChd = soapXml.CreateElement("pkif", "CustomerId", "http://danskebank.dk/PKI/PKIFactoryService");
            xChd.InnerText = customerId;
            xEle.AppendChild(xChd);

            xChd = soapXml.CreateElement("pkif", "RequestId", "http://danskebank.dk/PKI/PKIFactoryService");
            xChd.InnerText = reqId;
            xEle.AppendChild(xChd);

            xChd = soapXml.CreateElement("pkif", "Timestamp", "http://danskebank.dk/PKI/PKIFactoryService");
            xChd.InnerText = ts.ToString("o");
            xEle.AppendChild(xChd);

            xChd = soapXml.CreateElement("pkif", "InterfaceVersion", "http://danskebank.dk/PKI/PKIFactoryService");
            xChd.InnerText = "1";
            xEle.AppendChild(xChd);

            // Declares the xmlenc and xmldsig prefixes on the request element, in addition to its
            // own namespace.
            xChd = soapXml.CreateElement("tns", "CreateCertificateRequest", "http://danskebank.dk/PKI/PKIFactoryService/elements");
            xChd.SetAttribute("xmlns:tns", "http://danskebank.dk/PKI/PKIFactoryService/elements");
            xChd.SetAttribute("xmlns:xe", "http://www.w3.org/2001/04/xmlenc#");
            xChd.SetAttribute("xmlns:xd", "http://www.w3.org/2000/09/xmldsig#");
            XmlElement xCurr = xChd;

            xChd = soapXml.CreateElement("tns", "CustomerId", "http://danskebank.dk/PKI/PKIFactoryService/elements");
            xChd.InnerText = customerId;
            xCurr.AppendChild(xChd);

            xChd = soapXml.CreateElement("tns", "KeyGeneratorType", "http://danskebank.dk/PKI/PKIFactoryService/elements");
            // Tells the service the key pairs were generated in software by this client.
            xChd.InnerText = "software";
            xCurr.AppendChild(xChd);

            xChd = soapXml.CreateElement("tns", "EncryptionCertPKCS10", "http://danskebank.dk/PKI/PKIFactoryService/elements");
            // Each call creates and persists a new 2048-bit key pair in the user's key store; the
            // "Encr" suffix selects a key-exchange key, and the "Sign" suffix a signing key.
            xChd.InnerText = CreatePKRequest(customerId + "Encr");
            xCurr.AppendChild(xChd);

            xChd = soapXml.CreateElement("tns", "SigningCertPKCS10", "http://danskebank.dk/PKI/PKIFactoryService/elements");
            xChd.InnerText = CreatePKRequest(customerId + "Sign");
            xCurr.AppendChild(xChd);

            xChd = soapXml.CreateElement("tns", "Timestamp", "http://danskebank.dk/PKI/PKIFactoryService/elements");
            xChd.InnerText = tsString;
            xCurr.AppendChild(xChd);

            xChd = soapXml.CreateElement("tns", "RequestId", "http://danskebank.dk/PKI/PKIFactoryService/elements");
            xChd.InnerText = reqId;
            xCurr.AppendChild(xChd);

            xChd = soapXml.CreateElement("tns", "PIN", "http://danskebank.dk/PKI/PKIFactoryService/elements");
            // The PIN sits inside the request element, which is encrypted as a whole below.
            xChd.InnerText = pin;
            xCurr.AppendChild(xChd);
            
            TripleDESCryptoServiceProvider tdsp = null;
            // A new TripleDES provider comes with a random key and IV that serve as the one-time
            // content key.
            tdsp = new TripleDESCryptoServiceProvider();

            EncryptedXml eXml = new EncryptedXml();
            // With content set to false, the whole element, tags included, is encrypted, not just
            // its children.
            byte[] encryptedElement = eXml.EncryptData(xCurr, tdsp, false);
            EncryptedData edParent = new EncryptedData();
            // The Element type tells the receiver that the decrypted data replaces the whole
            // element.
            edParent.Type = EncryptedXml.XmlEncElementUrl;
            edParent.EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncTripleDESUrl);

            EncryptedKey ek = new EncryptedKey();

            CspParameters cspParams = new CspParameters();
            // Requires BankEncr to be loaded with an RSA public key; InitiateCert calls this only
            // after fetching the bank certificates.
            RSACryptoServiceProvider rsaKey = (RSACryptoServiceProvider)BankEncr.PublicKey.Key;
            // The content key is wrapped with RSA PKCS#1 v1.5 (false means no OAEP), matching the
            // RSA15 method declared next.
            byte[] encryptedKey = EncryptedXml.EncryptKey(tdsp.Key, rsaKey, false);
            ek.CipherData = new CipherData(encryptedKey);
            ek.EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncRSA15Url);

                edParent.KeyInfo.AddClause(new KeyInfoEncryptedKey(ek));

                // A fresh KeyInfo is the one serialized; the EncryptedKey clause added to it below
                // names the bank encryption certificate so the receiver knows which private key
                // unwraps the content key.
                edParent.KeyInfo = new KeyInfo();
                KeyInfoX509Data kd = new KeyInfoX509Data(BankEncr);
                ek.KeyInfo.AddClause(kd);

            edParent.KeyInfo.AddClause(new KeyInfoEncryptedKey(ek));
            // Holds the ciphertext of the whole request element produced above.
            edParent.CipherData.CipherValue = encryptedElement;

            // The element must be in the tree before ReplaceElement, which swaps it for the
            // EncryptedData element in its parent.
            xParent.AppendChild(xCurr);
            EncryptedXml.ReplaceElement(xCurr, edParent, false);
            xCurr.SetAttribute("xmlns:xenc", "http://www.w3.org/2001/04/xmlenc#");

            logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + string.Format("Communication with Danske Bank started (CreateCertificate)"));

            StreamWriter sw = new StreamWriter(request.GetRequestStream(), Encoding.UTF8);
            sw.Write(soapXml.OuterXml);
            sw.Flush();
            sw.Close();

            WebResponse response;
            response = request.GetResponse();
            XmlDocument responseXml = new XmlDocument();
            responseXml.PreserveWhitespace = true;
            responseXml.Load(response.GetResponseStream());
            response.Close();

            logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + string.Format("Communication with Danske Bank ended (CreateCertificate)"));

            XmlNamespaceManager nms = new XmlNamespaceManager(responseXml.NameTable);
            nms.AddNamespace("pkif", "http://danskebank.dk/PKI/PKIFactoryService");
            // A namespace-aware lookup, so the fault is found whatever prefix the response uses.
            XmlNode node = responseXml.SelectSingleNode("//pkif:PKIFactoryServiceFault", nms);
            if (node != null) // ERROR Fault Node was identified
            {
                // Paths are relative to the fault node here, and the message has the form
                // "ReturnCode: x ReturnText: y".
                string fe = "ReturnCode: " + node.SelectSingleNode("pkif:ReturnCode", nms).InnerText + " ";
                fe += "ReturnText: " + node.SelectSingleNode("pkif:ReturnText", nms).InnerText;
                throw new Exception(fe);
            }

            SignedXmlWithId signedXml = new SignedXmlWithId(responseXml);
            XmlNodeList nodeList = responseXml.GetElementsByTagName("Signature");
            if (nodeList.Count <= 0)
            {
                throw new Exception("Verification failed: No Signature was found in the document.");
            }

            signedXml.LoadXml((XmlElement)nodeList[0]);
            // The response is trusted only if it was signed by a certificate chaining to the bank
            // root.
            bool isSigned = CheckBankSignature(signedXml);

            if (isSigned)
            {
                XmlNamespaceManager xmlnsMngr = new XmlNamespaceManager(responseXml.NameTable);
                xmlnsMngr.AddNamespace("tns", "http://danskebank.dk/PKI/PKIFactoryService/elements");
                // The customer CA certificate is decoded from base64 and must build a chain from
                // the stores alone.
                X509Certificate2 cacert = new X509Certificate2(Convert.FromBase64String(responseXml.SelectSingleNode("//tns:CACert", xmlnsMngr).InnerText));
                if (VerifyCertificate(cacert))
                {
                    // The CA goes to the personal store, not the Root store.
                    StoreCertificate(cacert);
                    SaveCertInfo("custroot", cacert.SerialNumber);
                }
                else { throw new Exception("User CA certificate could not be verified."); }
                X509Certificate2 encrCert = new X509Certificate2(Convert.FromBase64String(responseXml.SelectSingleNode("//tns:EncryptionCert", xmlnsMngr).InnerText));
                // The customer CA is added to the chain's extra store so the issued certificate
                // can chain through it.
                if (VerifyCertificate(encrCert, cacert))
                {
                    // InstallResponse pairs the issued certificate with the private key created by
                    // CreatePKRequest and places it in the user's personal store; the same base64
                    // text is installed.
                    InstallCert(responseXml.SelectSingleNode("//tns:EncryptionCert", xmlnsMngr).InnerText);
                    SaveCertInfo("custencr", encrCert.SerialNumber);
                }
                else { throw new Exception("User Encryption certificate could not be verified."); }
                X509Certificate2 signCert = new X509Certificate2(Convert.FromBase64String(responseXml.SelectSingleNode("//tns:SigningCert", xmlnsMngr).InnerText));
                if (VerifyCertificate(signCert, cacert))
                {
                    // Installing the signing certificate makes it findable later by serial for use
                    // as CustSign.
                    InstallCert(responseXml.SelectSingleNode("//tns:SigningCert", xmlnsMngr).InnerText);
                    SaveCertInfo("custsign", signCert.SerialNumber);
                }
                else { throw new Exception("User Signing certificate could not be verified."); }
            }
            else
            {
                throw new Exception("Verification failed: Signature was not valid.");
            }
            logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + string.Format("Certificates created for {0}", customerId));
        }
        //---------------------------------------------------------------------------------------------
        private void RenewCertificates(string customerId, Boolean test = true)//---------------------------------------------------------------------------------------------
        {
            // Works like CreateCertificates but without a PIN; the request is signed with the
            // current customer signing certificate instead.
            logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + string.Format("Renew {0} certificates", customerId));

            DateTime ts = DateTime.UtcNow;
            string tsString = ts.ToString("o");
            // Same unpadded request id scheme as the other requests.
            string reqId = DateTime.Now.DayOfYear.ToString() + DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString();

            Uri url = new Uri("https://businessws.danskebank.com/ra/pkiservice.asmx");
            HttpWebRequest request;
            request = (HttpWebRequest)WebRequest.Create(url);

            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            request.Headers.Add("SOAPAction", "\"RenewCertificate\"");

            XmlDocument soapXml = new XmlDocument();
            soapXml.PreserveWhitespace = true;
            soapXml.CreateXmlDeclaration("1.0", "UTF-8", "");

            XmlElement xEnv = soapXml.CreateElement("soapenv", "Envelope", "http://schemas.xmlsoap.org/soap/envelope");
            xEnv.SetAttribute("xmlns:pkif", "http://danskebank.dk/PKI/PKIFactoryService");
            xEnv.SetAttribute("xmlns:soapenv", "http://schemas.xmlsoap.org/soap/envelope/");
            soapXml.AppendChild(xEnv);
            XmlElement xEle = xEnv;

            XmlElement xChd = soapXml.CreateElement("soapenv", "Header", "http://schemas.xmlsoap.org/soap/envelope/");
            xEle.AppendChild(xChd);

            xChd = soapXml.CreateElement("soapenv", "Body", "http://schemas.xmlsoap.org/soap" + "/" + "envelope/");
            xEle.AppendChild(xChd);
            xEle = xChd;

            xChd = soapXml.CreateElement("pkif", "RenewCertificateIn", "http://danskebank.dk/PKI/PKIFactoryService");
            xEle.AppendChild(xChd);
            XmlElement xParent = xChd;

            xEle = xChd;
            xChd = soapXml.CreateElement("pkif", "RequestHeader", "http://danskebank.dk/PKI/PKIFactoryService");
            xEle.AppendChild(xChd);
            xEle = xChd;

            xChd = soapXml.CreateElement("pkif", "SenderId", "http://danskebank.dk/PKI/PKIFactoryService");
            xChd.InnerText = customerId;
            xEle.AppendChild(xChd);

            xChd = soapXml.CreateElement("pkif", "CustomerId", "http://danskebank.dk/PKI/PKIFactoryService");
            xChd.InnerText = customerId;
            xEle.AppendChild(xChd);

            xChd = soapXml.CreateElement("pkif", "RequestId", "http://danskebank.dk/PKI/PKIFactoryService");
            xChd.InnerText = reqId;
            xEle.AppendChild(xChd);

            xChd = soapXml.CreateElement("pkif", "Timestamp", "http://danskebank.dk/PKI/PKIFactoryService");
            xChd.InnerText = ts.ToString("o"); ;
            xEle.AppendChild(xChd);

            xChd = soapXml.CreateElement("pkif", "InterfaceVersion", "http://danskebank.dk/PKI/PKIFactoryService");
            xChd.InnerText = "1";
            xEle.AppendChild(xChd);

            // Same request element as the create call, minus the PIN.
            xChd = soapXml.CreateElement("tns", "RenewCertificateRequest", "http://danskebank.dk/PKI/PKIFactoryService/elements");
            xChd.SetAttribute("xmlns:tns", "http://danskebank.dk/PKI/PKIFactoryService/elements");
            xChd.SetAttribute("xmlns:xe", "http://www.w3.org/2001/04/xmlenc#");
            xChd.SetAttribute("xmlns:xd", "http://www.w3.org/2000/09/xmldsig#");
            XmlElement xCurr = xChd;

            xChd = soapXml.CreateElement("tns", "CustomerId", "http://danskebank.dk/PKI/PKIFactoryService/elements");
            xChd.InnerText = customerId;
            xCurr.AppendChild(xChd);

            xChd = soapXml.CreateElement("tns", "KeyGeneratorType", "http://danskebank.dk/PKI/PKIFactoryService/elements");
            xChd.InnerText = "software";
            xCurr.AppendChild(xChd);

            xChd = soapXml.CreateElement("tns", "EncryptionCertPKCS10", "http://danskebank.dk/PKI/PKIFactoryService/elements");
            xChd.InnerText = CreatePKRequest(customerId + "Encr");
            xCurr.AppendChild(xChd);

            xChd = soapXml.CreateElement("tns", "SigningCertPKCS10", "http://danskebank.dk/PKI/PKIFactoryService/elements");
            xChd.InnerText = CreatePKRequest(customerId + "Sign");
            xCurr.AppendChild(xChd);

            xChd = soapXml.CreateElement("tns", "Timestamp", "http://danskebank.dk/PKI/PKIFactoryService/elements");
            xChd.InnerText = tsString;
            xCurr.AppendChild(xChd);

            xChd = soapXml.CreateElement("tns", "RequestId", "http://danskebank.dk/PKI/PKIFactoryService/elements");
            xChd.InnerText = reqId;
            xCurr.AppendChild(xChd);

            // The element is copied into its own document so the enveloped signature with an empty
            // reference covers just this request element.
            XmlDocument elementDoc = new XmlDocument();
            elementDoc.LoadXml(xCurr.OuterXml);
            // CustSign must have a usable private key; SignXml appends the signature inside the
            // copy's root element.
            SignXml(elementDoc, CustSign);

            TripleDESCryptoServiceProvider tdsp = null;
            tdsp = new TripleDESCryptoServiceProvider();
            EncryptedXml eXml = new EncryptedXml();
            // The signed copy is what gets encrypted, so the service decrypts a request that
            // carries the customer signature.
            byte[] encryptedElement = eXml.EncryptData(elementDoc.DocumentElement, tdsp, false);
            EncryptedData edParent = new EncryptedData();
            edParent.Type = EncryptedXml.XmlEncElementUrl;
            edParent.EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncTripleDESUrl);

            EncryptedKey ek = new EncryptedKey();

            CspParameters cspParams = new CspParameters();
            // Requires BankEncr loaded; Init loads it from the settings or refreshes it before
            // calling this.
            RSACryptoServiceProvider rsaKey = (RSACryptoServiceProvider)BankEncr.PublicKey.Key;
            byte[] encryptedKey = EncryptedXml.EncryptKey(tdsp.Key, rsaKey, false);
            ek.CipherData = new CipherData(encryptedKey);
            ek.EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncRSA15Url);

            edParent.KeyInfo.AddClause(new KeyInfoEncryptedKey(ek));

            edParent.KeyInfo = new KeyInfo();
            KeyInfoX509Data kd = new KeyInfoX509Data(BankEncr);
            ek.KeyInfo.AddClause(kd);

            edParent.KeyInfo.AddClause(new KeyInfoEncryptedKey(ek));
            edParent.CipherData.CipherValue = encryptedElement;

            // xCurr itself stays unsigned; it is swapped for EncryptedData whose ciphertext holds
            // the signed copy.
            xParent.AppendChild(xCurr);
            EncryptedXml.ReplaceElement(xCurr, edParent, false);
            xCurr.SetAttribute("xmlns:xenc", "http://www.w3.org/2001/04/xmlenc#");

            logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + string.Format("Communication with Danske Bank started (RenewCertificate)"));

            StreamWriter sw = new StreamWriter(request.GetRequestStream(), Encoding.UTF8);
            sw.Write(soapXml.OuterXml);
            sw.Flush();
            sw.Close();

            WebResponse response;
            response = request.GetResponse();
            XmlDocument responseXml = new XmlDocument();
            responseXml.PreserveWhitespace = true;
            responseXml.Load(response.GetResponseStream());
            response.Close();

            logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + string.Format("Communication with Danske Bank ended (RenewCertificate)"));

            XmlNamespaceManager nms = new XmlNamespaceManager(responseXml.NameTable);
            nms.AddNamespace("pkif", "http://danskebank.dk/PKI/PKIFactoryService");
            // Matches the pkif prefix literally, like the bank certificate request.
            XmlNodeList InnerNodeList = responseXml.GetElementsByTagName("pkif:PKIFactoryServiceFault");

            if (InnerNodeList.Count >= 1) // ERROR Fault Node was identified
            {
                String fe = InnerNodeList.Item(0).SelectSingleNode("//pkif:ReturnCode", nms).InnerText;
                fe += " - " + InnerNodeList.Item(0).SelectSingleNode("//pkif:ReturnText", nms).InnerText;
                throw new Exception(fe);
            }

            SignedXmlWithId signedXml = new SignedXmlWithId(responseXml);
            XmlNodeList nodeList = responseXml.GetElementsByTagName("Signature");
            if (nodeList.Count <= 0)
            {
                // Signature problems here surface as CryptographicException rather than a plain
                // Exception.
                throw new CryptographicException("Verification failed: No Signature was found in the document.");
            }

            signedXml.LoadXml((XmlElement)nodeList[0]);
            // Verified against the bankroot field, which Init may have just refreshed.
            bool isSigned = CheckBankSignature(signedXml);

            if (isSigned)
            {
                XmlNamespaceManager xmlnsMngr = new XmlNamespaceManager(responseXml.NameTable);
                xmlnsMngr.AddNamespace("tns", "http://danskebank.dk/PKI/PKIFactoryService/elements");
                X509Certificate2 cacert = new X509Certificate2(Convert.FromBase64String(responseXml.SelectSingleNode("//tns:CACert", xmlnsMngr).InnerText));
                // Renewal may return a new CA, which replaces the recorded custroot serial.
                if (VerifyCertificate(cacert))
                {
                    StoreCertificate(cacert);
                    SaveCertInfo("custroot", cacert.SerialNumber);
                }
                else { throw new Exception("User CA certificate could not be verified."); }
                X509Certificate2 encrCert = new X509Certificate2(Convert.FromBase64String(responseXml.SelectSingleNode("//tns:EncryptionCert", xmlnsMngr).InnerText));
                if (VerifyCertificate(encrCert, cacert))
                {
                    InstallCert(responseXml.SelectSingleNode("//tns:EncryptionCert", xmlnsMngr).InnerText);
                    SaveCertInfo("custencr", encrCert.SerialNumber);
                }
                else { throw new Exception("User Encryption certificate could not be verified."); }
                X509Certificate2 signCert = new X509Certificate2(Convert.FromBase64String(responseXml.SelectSingleNode("//tns:SigningCert", xmlnsMngr).InnerText));
                // Replaces the custsign serial, so the next Init loads the renewed signing
                // certificate.
                if (VerifyCertificate(signCert, cacert))
                {
                    InstallCert(responseXml.SelectSingleNode("//tns:SigningCert", xmlnsMngr).InnerText);
                    SaveCertInfo("custsign", signCert.SerialNumber);
                }
                else { throw new Exception("User Signing certificate could not be verified."); }
            }
            else
            {
                throw new CryptographicException("Verification failed: Signature was not valid.");
            }

            // Reached only when all three returned certificates were verified and recorded.
            logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + string.Format("Certificates renewed for {0}", customerId));
        }

        //---------------------------------------------------------------------------------------------
        private X509Certificate2 GetCertificateSn(string serialnumber, bool trusted = false)//---------------------------------------------------------------------------------------------
        {
            // Returns the certificate only when exactly one match is found; zero or several
            // matches give null.
            logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + string.Format("Get certificate with serialnumber {0}", serialnumber));
            X509Store store;
            // trusted selects the user's Root store; otherwise the constructor with only a
            // location opens the personal (My) store.
            if (trusted)
                store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            else
                store = new X509Store(StoreLocation.CurrentUser);
            // OpenExistingOnly throws instead of creating a store that does not exist.
            store.Open(OpenFlags.OpenExistingOnly);

            // validOnly is false, so expired or untrusted certificates are still found by serial.
            X509Certificate2Collection col = store.Certificates.Find(X509FindType.FindBySerialNumber, serialnumber, false);
            if (col.Count == 1)
            {
                X509Certificate2 cert = col[0];
                return cert;
            }
            else return null;
        }

        //---------------------------------------------------------------------------------------------
        private X509Certificate2 GetDBGRoot(Boolean renew = false)//---------------------------------------------------------------------------------------------
        {
            // Returns a root certificate whose subject contains DBGROOT, falling back to a file
            // beside the assembly.
            logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + string.Format("Get DBGRoot certificate"));
            X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.OpenExistingOnly);
            // validOnly is true, so only certificates that pass chain validation are returned.
            X509Certificate2Collection col = store.Certificates.Find(X509FindType.FindBySubjectName, "DBGROOT", true);
            // The file fallback looks for DBGROOT.cer in the executing assembly's folder.
            string fileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "/DBGROOT.cer";

            if (col.Count > 0)
            {
                List<X509Certificate2> dbgRoots = new List<X509Certificate2>();
                foreach (X509Certificate2 cert in col)
                {
                    dbgRoots.Add(cert);
                }
                // Sorted by expiry, earliest first; only the two latest-expiring certificates are
                // kept.
                dbgRoots = dbgRoots.OrderBy(x => x.NotAfter).ToList();
                if (dbgRoots.Count > 2)
                {
                    // For example, roots expiring in years 2, 5 and 8 leave [5, 8].
                    dbgRoots.RemoveRange(0, dbgRoots.Count - 2);
                }
                X509Certificate2 dbgRoot;
                // renew picks the earlier of the two kept roots and the default picks the latest;
                // with one root, both pick it.
                if(renew)
                { dbgRoot = dbgRoots.FirstOrDefault(); } 
                else 
                { dbgRoot = dbgRoots.Last(); }
                
                return dbgRoot;
            }
            else if (File.Exists(fileName))
            {
                // Reopens the store for writing, adds the file's certificate to the user's Root
                // store and returns it.
                store.Open(OpenFlags.ReadWrite);
                X509Certificate2 cert = new X509Certificate2(fileName);
                store.Add(cert);
                return cert;
            }
            else
            {
                // Null only when the store has no valid match and no file exists; VerifyRootCert
                // reports this as false.
                return null;
            }
        }
        //---------------------------------------------------------------------------------------------
        private string GetDirectoryPath()//---------------------------------------------------------------------------------------------
        {
            // Resolves to the Dalrodex folder under the machine-wide application data folder,
            // which is created on first use.
            string directoryPath = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalrodex");
            if (!Directory.Exists(directoryPath))
                Directory.CreateDirectory(directoryPath);
            return directoryPath;
        }
        //---------------------------------------------------------------------------------------------
        private Boolean VerifyCertificate(X509Certificate2 x509Cert, System.Security.Cryptography.X509Certificates.X509Certificate2 caCert = null, Boolean isRoot = false)//---------------------------------------------------------------------------------------------
        {
            // Returns true when a chain builds cleanly, or when a self-signed root has only an
            // untrusted-root status and isRoot is set; any other chain status throws.
            logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + string.Format("Verify certificate {0}", x509Cert.GetNameInfo(X509NameType.SimpleName, false)));
            Boolean result = false;

            //On our chain policy we'll set which certificates we trust
            System.Security.Cryptography.X509Certificates.X509Chain chain = new System.Security.Cryptography.X509Certificates.X509Chain();
            if (caCert != null)
                chain.ChainPolicy.ExtraStore.Add(caCert);
            chain.ChainPolicy.RevocationFlag = X509RevocationFlag.ExcludeRoot;
            // Revocation is not checked.
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            // Caps online retrieval of missing chain certificates at one minute.
            chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 1, 0);
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;

            result = chain.Build(x509Cert);
            if (chain.ChainStatus.Length > 0)
            {
                string fe = "";
                foreach (X509ChainStatus chainStatus in chain.ChainStatus)
                {

                    // The exception applies only when the certificate is self-signed, the single
                    // status is UntrustedRoot and the caller marked it as a root.
                    if (x509Cert.Subject == x509Cert.Issuer && chainStatus.Status == X509ChainStatusFlags.UntrustedRoot && chain.ChainStatus.Length == 1 && isRoot)
                    {
                        result = true;
                        break;//Root was not trusted, but that is not possible since it wasn't yet trusted by the user
                    }
                    fe += chainStatus.Status + " - " + chainStatus.StatusInformation + "\n";
                    // The throw is inside the loop, so the message holds only the first status
                    // that is not excused.
                    throw new Exception(fe);
                }
            }
            // False comes back only when Build fails without reporting any status; otherwise the
            // result is true or an exception.
            return result;
        }
        //---------------------------------------------------------------------------------------------
        private Boolean CheckBankSignature(SignedXml signedXml)
        {
            // Without a bank root or a KeyInfo in the signature there is nothing to trust, so the
            // response counts as unsigned.
            if (bankroot == null || signedXml.KeyInfo == null)
                return false;
            foreach (KeyInfoClause clause in signedXml.KeyInfo)
            {
                KeyInfoX509Data x509Data = clause as KeyInfoX509Data;
                // Only X509Data clauses are used; other key info types are skipped.
                if (x509Data == null || x509Data.Certificates == null)
                    continue;
                foreach (X509Certificate certificate in x509Data.Certificates)
                {
                    X509Certificate2 signer = new X509Certificate2(certificate);
                    X509Chain chain = new X509Chain();
                    // The bank root is supplied as an extra store, and
                    // AllowUnknownCertificateAuthority lets the chain build even if that root is
                    // not in the trusted store.
                    chain.ChainPolicy.ExtraStore.Add(bankroot);
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                    chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
                    // Three checks must all pass: the chain builds, its last element has the bank
                    // root's thumbprint, and the signature verifies with this certificate's key.
                    // verifySignatureOnly skips a second certificate validity check.
                    if (chain.Build(signer)
                        && chain.ChainElements[chain.ChainElements.Count - 1].Certificate.Thumbprint == bankroot.Thumbprint
                        && signedXml.CheckSignature(signer, true))
                        return true;
                }
            }
            // False when no embedded certificate meets all three checks.
            return false;
        }
        //---------------------------------------------------------------------------------------------
        private void StoreCertificate(X509Certificate2 x509Cert, Boolean trusted = false)//---------------------------------------------------------------------------------------------
        {
            // trusted selects the Root store, as in GetCertificateSn, so certificates land where
            // the lookups search.
            logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + string.Format("Store certificate {0}", x509Cert.GetNameInfo(X509NameType.SimpleName, false)));
            try
            {
                X509Store store;
                if (trusted)
                    store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
                else
                    store = new X509Store(StoreLocation.CurrentUser);
                // ReadWrite is needed to add; without permission the store throws
                // CryptographicException.
                store.Open(OpenFlags.ReadWrite);
             
                store.Add(x509Cert);
                store.Close();
            }
            catch (CryptographicException)
            {
                // A permission failure is only logged and not rethrown, so the serial is still
                // recorded even though the certificate is not in the store.
                logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + string.Format("{0} does not have the required permission to the certificate store", Environment.UserName));
                logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + string.Format("WARNING: Certificate must be updated manually by Administrator"));
            }
            catch (Exception ex)
            {
                logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + string.Format("Store Certificate failed with error {0}", ex.Message));
                // Any other failure is logged and rethrown.
                throw ex;
            }
        }
        //---------------------------------------------------------------------------------------------
        private string CreatePKRequest(string friendlyName)//---------------------------------------------------------------------------------------------
        {
            // Builds a base64 PKCS#10 request for a new RSA key created in the current user's
            // context.
            CCspInformation objCSP = new CCspInformation();
            CCspInformations objCSPs = new CCspInformations();
            IX509CertificateRequestPkcs10 objPKCS10 = new CX509CertificateRequestPkcs10();
            CX500DistinguishedName objDN = new CX500DistinguishedName();
            CX509Enrollment objEnroll = new CX509Enrollment();
            CX509CertificateRequestPkcs10 objPkcs10 = new CX509CertificateRequestPkcs10();

            objCSP.InitializeFromName("Microsoft Enhanced Cryptographic Provider v1.0");
            objCSPs.Add(objCSP);
            IX509PrivateKey objKey = new CX509PrivateKey();

            // The key is exportable, 2048-bit and per-user, held by the named legacy RSA provider.
            objKey.ExportPolicy = X509PrivateKeyExportFlags.XCN_NCRYPT_ALLOW_EXPORT_FLAG;
            objKey.Length = 2048;
            objKey.MachineContext = false;
            objKey.ProviderType = X509ProviderType.XCN_PROV_RSA_FULL;
            objKey.ProviderName = "Microsoft Enhanced Cryptographic Provider v1.0";
            objKey.CspInformations = objCSPs;

            // A name ending in "Sign" gets a signature key with signing usage; anything else gets
            // a key-exchange key with key-agreement usage.
            if (friendlyName.EndsWith("Sign"))
            {
                objKey.KeySpec = X509KeySpec.XCN_AT_SIGNATURE;  //You need either AT_SIGNATURE 
                objKey.KeyUsage = X509PrivateKeyUsageFlags.XCN_NCRYPT_ALLOW_SIGNING_FLAG;
            }
            else
            {
                objKey.KeySpec = X509KeySpec.XCN_AT_KEYEXCHANGE; //Or AT_KEYEXCHANGE 
                objKey.KeyUsage = X509PrivateKeyUsageFlags.XCN_NCRYPT_ALLOW_KEY_AGREEMENT_FLAG;
            }

            // Create persists the key in the user's key container, where InstallResponse later
            // finds it to pair with the issued certificate.
            objKey.Create();
            // For example, "12345Encr" gives the subject "CN=12345Encr".
            string SuggestedDN = "CN=" + friendlyName;
            objDN.Encode(SuggestedDN, X500NameFlags.XCN_CERT_X500_NAME_STR);
            objPkcs10.InitializeFromPrivateKey(X509CertificateEnrollmentContext.ContextUser, objKey, "");
            objPkcs10.Subject = objDN;

            objEnroll.InitializeFromRequest(objPkcs10);
            // The request text returned is base64, as the PKCS10 elements of the SOAP request
            // carry it.
            string csr = objEnroll.CreateRequest(EncodingType.XCN_CRYPT_STRING_BASE64);

            return csr;
        }
        //---------------------------------------------------------------------------------------------
        private void InstallCert(string strCert)//---------------------------------------------------------------------------------------------
        {
            CX509Enrollment objEnrollment = new CX509Enrollment();

            try
            {
                // Uses the user context, matching the context the request was created in, so the
                // pending key is found.
                objEnrollment.Initialize(X509CertificateEnrollmentContext.ContextUser);
                // AllowUntrustedRoot lets the certificate install even though the customer CA is
                // not in the trusted Root store.
                objEnrollment.InstallResponse(InstallResponseRestrictionFlags.AllowUntrustedRoot, strCert, EncodingType.XCN_CRYPT_STRING_BASE64, null);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        //---------------------------------------------------------------------------------------------
        private void SaveCertInfo(string certId, string certSn)//---------------------------------------------------------------------------------------------
        {
            // Adds or updates an element named certId directly under the settings document
            // element; the document must already have a document element.
            logBuilder.AppendLine(DateTime.Now.ToLongTimeString() + " - " + string.Format("Save certificate information"));

            // The "//" lookup finds an existing element anywhere, so a name already present is
            // overwritten and never duplicated.
            if (xmlDocSettings.SelectSingleNode("//" + certId) == null)
            {
                XmlNode root = xmlDocSettings.DocumentElement;
                XmlNode certNode = xmlDocSettings.CreateElement(certId);
                certNode.InnerText = certSn;
                root.AppendChild(certNode);
            }
            else 
            {
                XmlNode certNode = xmlDocSettings.SelectSingleNode("//" + certId);
                certNode.InnerText = certSn;
            }


        }
        //---------------------------------------------------------------------------------------------
        internal void SignXml(XmlDocument Doc, X509Certificate2 signX509Certificate)//---------------------------------------------------------------------------------------------
        {
            // Mono's store gives a certificate back without its key, which Mono keeps in the container named by the thumbprint.
            RSACryptoServiceProvider cryptoServiceProviderKey = (signX509Certificate.PrivateKey ?? new RSACryptoServiceProvider(new CspParameters { KeyContainerName = signX509Certificate.Thumbprint, Flags = CspProviderFlags.UseExistingKey })) as RSACryptoServiceProvider;

            // Create an XML Signature object
            SignedXml signedXml = new SignedXml(Doc);
            
            // Load the signing key into the signature object
            signedXml.SigningKey = cryptoServiceProviderKey;

            // Setting Canonicalization method to XML Exclusive Canonicalization
            signedXml.SignedInfo.CanonicalizationMethod = "http://www.w3.org/2001/10/xml-exc-c14n#";
            
            // Reference contains
            // the {URI, Transform, Hashing Method}
            Reference reference = new Reference();
            // An empty URI references the whole document, here the copied request element.
            reference.Uri = "";

            // Using enveloped signature transform it means we are creating a signature
            // and placing the generated signature into the zone using a transform algorithm
            XmlDsigEnvelopedSignatureTransform envelope = new XmlDsigEnvelopedSignatureTransform();
            // Without this transform, the digest would have to cover the signature element that is
            // being added to the same document.
            reference.AddTransform(envelope);

            // Exclusive canonicalization keeps the digest independent of namespace declarations
            // inherited from outer elements.
            Transform transform = new XmlDsigExcC14NTransform();
            reference.AddTransform(transform);

            signedXml.AddReference(reference);
            
            // Setting Key Info using certificate's issuer-serial pair (this could be overridden based on target scenario)
            KeyInfo keyInfo = new KeyInfo();
            // KeyInfo carries both the full certificate and its issuer and serial, so the receiver
            // can verify without a separate lookup.
            KeyInfoX509Data cd = new KeyInfoX509Data();
            cd.AddCertificate(signX509Certificate);
            cd.AddIssuerSerial(signX509Certificate.Issuer, signX509Certificate.GetSerialNumberString());
            keyInfo.AddClause(cd);
            signedXml.KeyInfo = keyInfo;
            
            // Computes the digest and signature value with the private key resolved at the start
            // of the method.
            signedXml.ComputeSignature();

            XmlElement xmlDigitalSignature = signedXml.GetXml();
            
            //Appending the signature element to the document element
            Doc.DocumentElement.AppendChild(Doc.ImportNode(xmlDigitalSignature, true));
        }
        //---------------------------------------------------------------------------------------------
        private class SignedXmlWithId : SignedXml//---------------------------------------------------------------------------------------------
        {

            // These constructors are the same as in SignedXml
            public SignedXmlWithId(XmlDocument xml) : base(xml) { }

            public SignedXmlWithId(XmlElement xmlElement) : base(xmlElement) { }

            // We need to override this function to signal that we'
            // re looking for 'xml: id'
            public override XmlElement GetIdElement(XmlDocument doc, string id)
            {
                // The base class matches only Id, ID and id attributes; the xml:id search runs
                // only when that finds nothing.
                XmlElement retVal = base.GetIdElement(doc, id);

                if (retVal == null)
                {
                    XmlNamespaceManager nsManager = new XmlNamespaceManager(doc.NameTable);
                    // The xml prefix is predefined in any XmlNamespaceManager, so no namespace
                    // needs adding; the first element whose xml:id equals the id is returned.
                    retVal = doc.SelectSingleNode("//*[@xml:id=\"" + id + "\"]", nsManager)
                    as XmlElement;
                }

                // Null when neither lookup finds the element, which makes the reference fail
                // during signature checking.
                return retVal;
            }
        }
    }

}
