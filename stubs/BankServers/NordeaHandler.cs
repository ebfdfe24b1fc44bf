// Stand-in for Nordea's file and certificate services (part of stubs/BankServers).
namespace BankServers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Cryptography.Xml;
    using System.Text;
    using System.Xml;
    using Org.BouncyCastle.Asn1.X509;
    using Org.BouncyCastle.Pkcs;
    using Org.BouncyCastle.X509;
    using BcCertificate = Org.BouncyCastle.X509.X509Certificate;

    /// <summary>
    /// Nordea's web services: the file service (filetransfer.nordea.com/services/CorporateFileService,
    /// ws.ebridge.prod.nordea.com/ws/CorporateFileService) and the certificate service
    /// (filetransfer.nordea.com/services/CertificateService). Requests must carry a WS-Security signature
    /// and a signed ApplicationRequest by a customer certificate this stand-in's CA issued for the request's
    /// CustomerId; answers are signed with its own bank certificate. Its data, under nordea/ of the data folder:
    ///   &lt;CustomerId&gt;/activationcode          the activation code the bank gave the customer (a run writes it)
    ///   &lt;CustomerId&gt;/certificates            the serial numbers (hex, one a line) of the certificates issued for the
    ///                                      customer: those it issues, and those a run makes with its CA
    ///   &lt;CustomerId&gt;/&lt;FileType&gt;/&lt;FileReference&gt;.xml   the files it holds: uploads, gunzipped, and files a run puts there
    ///   &lt;FileReference&gt;.downloaded beside a file   once the file was downloaded
    /// </summary>
    public class NordeaHandler : HostHandler
    {
        private const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string WsseNs = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        private const string WsuNs = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
        private const string ModelNs = "http://model.bxd.fi";
        private const string FileServiceNs = "http://bxd.fi/CorporateFileService";
        private const string FileDataNs = "http://bxd.fi/xmldata/";
        private const string CertificateServiceNs = "http://bxd.fi/CertificateService";
        private const string CertificateDataNs = "http://filetransfer.nordea.com/xmldata/";
        private const string Declaration = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";

        /// <summary>
        /// The file types it accepts, with their direction.
        /// </summary>
        private static readonly Dictionary<string, string> FileTypes = new Dictionary<string, string>
        {
            { "pain.001.001.03", "Upload" },
            { "pain.002.001.03", "Download" },
            { "camt.053.001.02", "Download" },
            { "camt.054.001.02", "Download" },
        };

        private X509Certificate2 bankCertificate;

        /// <summary>
        /// Which service answers depends only on how the path ends; the HTTP method, the SOAPAction
        /// header and the content type are not looked at.
        /// </summary>
        public override void Handle(Request request, Response response)
        {
            XmlDocument envelope = Load(request.BodyText);
            if (request.Path.EndsWith("/CertificateService"))
            {
                response.Text(GetCertificate(envelope).OuterXml);
            }
            else if (request.Path.EndsWith("/CorporateFileService"))
            {
                XmlDocument answer = FileService(envelope);
                if (answer == null)
                {
                    response.Status = 500;
                    answer = Load("<soapenv:Envelope xmlns:soapenv=\"" + SoapNs + "\"><soapenv:Body><soapenv:Fault><faultcode>soapenv:Client</faultcode><faultstring>Authentication failed</faultstring></soapenv:Fault></soapenv:Body></soapenv:Envelope>");
                }
                response.Text(answer.OuterXml);
            }
            else
            {
                response.Status = 404;
                response.ContentType = "text/plain";
                response.Text("No service at " + request.Path + "\n");
            }
        }

        /// <summary>
        /// The signed answer to a file-service request, or null when its WS-Security signature fails.
        /// </summary>
        private XmlDocument FileService(XmlDocument envelope)
        {
            XmlNamespaceManager ns = Namespaces(envelope);
            XmlNode token = envelope.SelectSingleNode("//wsse:Security/wsse:BinarySecurityToken", ns);
            XmlElement signature = (XmlElement)envelope.SelectSingleNode("//wsse:Security/ds:Signature", ns);
            X509Certificate2 customer = token == null ? null : Issued(Convert.FromBase64String(token.InnerText));
            if (customer == null || signature == null || !Verify(envelope, signature, customer))
                return null;
            XmlElement operation = (XmlElement)envelope.SelectSingleNode("/soapenv:Envelope/soapenv:Body/*", ns);
            XmlDocument request = Load(Encoding.UTF8.GetString(Convert.FromBase64String(operation.SelectSingleNode("mod:ApplicationRequest", ns).InnerText)));
            XmlDocument answer = Answer(request, customer);

            XmlDocument response = new XmlDocument();
            XmlElement root = Add(response, response, "soapenv:Envelope", SoapNs);
            XmlElement security = Add(response, Add(response, root, "soapenv:Header", SoapNs), "wsse:Security", WsseNs);
            XmlElement bankToken = Add(response, security, "wsse:BinarySecurityToken", WsseNs, Convert.ToBase64String(Bank.RawData));
            bankToken.SetAttribute("EncodingType", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary");
            bankToken.SetAttribute("ValueType", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3");
            XmlElement body = Add(response, root, "soapenv:Body", SoapNs);
            string bodyId = "id-" + Guid.NewGuid().ToString("N");
            body.SetAttribute("Id", WsuNs, bodyId);
            XmlElement output = Add(response, body, "cor:" + operation.LocalName.Substring(0, operation.LocalName.Length - 2) + "out", FileServiceNs);
            XmlElement header = Add(response, output, "mod:ResponseHeader", ModelNs);
            Add(response, header, "mod:SenderId", ModelNs, operation.SelectSingleNode("mod:RequestHeader/mod:SenderId", ns)?.InnerText);
            Add(response, header, "mod:RequestId", ModelNs, operation.SelectSingleNode("mod:RequestHeader/mod:RequestId", ns)?.InnerText);
            Add(response, header, "mod:Timestamp", ModelNs, DateTime.UtcNow.ToString("o"));
            Add(response, header, "mod:ResponseCode", ModelNs, "00");
            Add(response, header, "mod:ResponseText", ModelNs, "OK");
            Add(response, output, "mod:ApplicationResponse", ModelNs, Convert.ToBase64String(Encoding.UTF8.GetBytes(answer.OuterXml)));
            return Signed(response, "#" + bodyId);
        }

        /// <summary>
        /// Does the ApplicationRequest's command for its customer and answers a signed ApplicationResponse.
        /// </summary>
        private XmlDocument Answer(XmlDocument request, X509Certificate2 customer)
        {
            XmlNamespaceManager ns = Namespaces(request);
            string customerId = request.SelectSingleNode("//c2b:CustomerId", ns).InnerText;
            string folder = Path.Combine(Server.DataFolder, "nordea", customerId);
            string fileType = request.SelectSingleNode("//c2b:FileType", ns)?.InnerText ?? string.Empty;
            string targetId = request.SelectSingleNode("//c2b:TargetId", ns)?.InnerText ?? string.Empty;
            XmlDocument answer = new XmlDocument();
            List<XmlElement> payload = new List<XmlElement>();
            string code = "00";
            string text = "OK";
            XmlElement signature = (XmlElement)request.SelectSingleNode("/c2b:ApplicationRequest/ds:Signature", ns);
            if (signature == null || !Verify(request, signature, customer) || !IssuedFor(customerId, customer))
            {
                code = "30";
                text = "Authentication failed";
            }
            else
            {
                switch (request.SelectSingleNode("//c2b:Command", ns).InnerText)
                {
                    case "UploadFile":
                        string direction;
                        if (!FileTypes.TryGetValue(fileType, out direction) || direction != "Upload")
                        {
                            code = "21";
                            text = "File type not accepted: " + fileType;
                            break;
                        }
                        byte[] content = Convert.FromBase64String(request.SelectSingleNode("//c2b:Content", ns).InnerText);
                        if (request.SelectSingleNode("//c2b:Compression", ns)?.InnerText == "true")
                        {
                            using (GZipStream gzip = new GZipStream(new MemoryStream(content), CompressionMode.Decompress))
                            using (MemoryStream plain = new MemoryStream())
                            {
                                gzip.CopyTo(plain);
                                content = plain.ToArray();
                            }
                        }
                        string path = Path.Combine(folder, fileType, Guid.NewGuid().ToString("N").Substring(0, 16) + ".xml");
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        File.WriteAllBytes(path, content);
                        payload.Add(Descriptors(answer, new[] { path }, targetId));
                        break;
                    case "DownloadFileList":
                        string status = request.SelectSingleNode("//c2b:Status", ns)?.InnerText ?? string.Empty;
                        IEnumerable<string> held = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.xml", SearchOption.AllDirectories) : new string[0];
                        payload.Add(Descriptors(answer, held.Where(f => (fileType.Length == 0 || Path.GetFileName(Path.GetDirectoryName(f)) == fileType) && (status == "NEW" || status == "DOWNLOADED" ? Status(f) == status : true)).OrderBy(File.GetLastWriteTimeUtc), targetId));
                        break;
                    // The same fixed list of file types comes back for every customer, whatever
                    // agreement the customer has; Nordea's service lists the types set up for that
                    // customer.
                    case "GetUserInfo":
                        XmlElement userFileTypes = answer.CreateElement("UserFileTypes", FileDataNs);
                        foreach (KeyValuePair<string, string> type in FileTypes)
                        {
                            XmlElement userFileType = Add(answer, userFileTypes, "UserFileType", FileDataNs);
                            Add(answer, userFileType, "TargetId", FileDataNs, targetId);
                            Add(answer, userFileType, "FileType", FileDataNs, type.Key);
                            Add(answer, userFileType, "Direction", FileDataNs, type.Value);
                        }
                        payload.Add(userFileTypes);
                        break;
                    case "DownloadFile":
                        StringBuilder files = new StringBuilder();
                        foreach (XmlNode reference in request.SelectNodes("//c2b:FileReferences/c2b:FileReference", ns))
                        {
                            string file = Directory.Exists(folder) ? Directory.GetFiles(folder, reference.InnerText + ".xml", SearchOption.AllDirectories).FirstOrDefault() : null;
                            if (file == null)
                            {
                                code = "26";
                                text = "File not found: " + reference.InnerText;
                                break;
                            }
                            string fileText = File.ReadAllText(file).TrimStart('\uFEFF');
                            files.Append(fileText.StartsWith("<?xml") ? fileText : Declaration + fileText);
                            File.WriteAllText(Path.ChangeExtension(file, ".downloaded"), DateTime.UtcNow.ToString("o"));
                        }
                        XmlElement contentElement = answer.CreateElement("Content", FileDataNs);
                        contentElement.InnerText = Convert.ToBase64String(Encoding.UTF8.GetBytes(files.ToString()));
                        if (code == "00")
                            payload.Add(contentElement);
                        break;
                    // DeleteFile, which the bank web-service standard also defines, lands here and
                    // gets code 12.
                    default:
                        code = "12";
                        text = "Unknown command";
                        break;
                }
            }
            XmlElement root = Add(answer, answer, "ApplicationResponse", FileDataNs);
            Add(answer, root, "CustomerId", FileDataNs, customerId);
            Add(answer, root, "Timestamp", FileDataNs, DateTime.UtcNow.ToString("o"));
            Add(answer, root, "ResponseCode", FileDataNs, code);
            Add(answer, root, "ResponseText", FileDataNs, text);
            foreach (XmlElement element in payload)
                root.AppendChild(element);
            return Signed(answer, string.Empty);
        }

        private XmlElement Descriptors(XmlDocument answer, IEnumerable<string> files, string targetId)
        {
            XmlElement descriptors = answer.CreateElement("FileDescriptors", FileDataNs);
            foreach (string file in files)
            {
                XmlElement descriptor = Add(answer, descriptors, "FileDescriptor", FileDataNs);
                Add(answer, descriptor, "FileReference", FileDataNs, Path.GetFileNameWithoutExtension(file));
                Add(answer, descriptor, "TargetId", FileDataNs, targetId);
                Add(answer, descriptor, "FileType", FileDataNs, Path.GetFileName(Path.GetDirectoryName(file)));
                Add(answer, descriptor, "FileTimestamp", FileDataNs, File.GetLastWriteTimeUtc(file).ToString("o"));
                Add(answer, descriptor, "Status", FileDataNs, Status(file));
            }
            return descriptors;
        }

        private static string Status(string file)
        {
            return File.Exists(Path.ChangeExtension(file, ".downloaded")) ? "DOWNLOADED" : "NEW";
        }

        /// <summary>
        /// Issues a certificate for the request's key: a first one against the HMAC made with the customer's
        /// activation code, a renewal against the signature of the customer's current certificate.
        /// </summary>
        private XmlDocument GetCertificate(XmlDocument envelope)
        {
            XmlNamespaceManager ns = Namespaces(envelope);
            XmlDocument request = Load(Encoding.UTF8.GetString(Convert.FromBase64String(envelope.SelectSingleNode("//cer:ApplicationRequest", ns).InnerText)));
            string customerId = request.SelectSingleNode("//bxd:CustomerId", ns).InnerText;
            byte[] content = Convert.FromBase64String(request.SelectSingleNode("//bxd:Content", ns).InnerText);
            Pkcs10CertificationRequest csr = new Pkcs10CertificationRequest(content);
            XmlNode hmac = request.SelectSingleNode("//bxd:HMAC", ns);
            bool granted;
            if (hmac != null)
            {
                string codeFile = Path.Combine(Server.DataFolder, "nordea", customerId, "activationcode");
                granted = File.Exists(codeFile) && Convert.ToBase64String(new HMACSHA1(Encoding.UTF8.GetBytes(File.ReadAllText(codeFile).Trim())).ComputeHash(content)) == hmac.InnerText;
            }
            else
            {
                XmlElement signature = (XmlElement)request.SelectSingleNode("/bxd:CertApplicationRequest/ds:Signature", ns);
                XmlNode current = request.SelectSingleNode("//ds:X509Certificate", ns);
                X509Certificate2 customer = current == null ? null : Issued(Convert.FromBase64String(current.InnerText));
                granted = customer != null && signature != null && Verify(request, signature, customer) && IssuedFor(customerId, customer);
            }

            XmlDocument answer = new XmlDocument();
            XmlElement root = Add(answer, answer, "CertApplicationResponse", CertificateDataNs);
            Add(answer, root, "CustomerId", CertificateDataNs, customerId);
            Add(answer, root, "Timestamp", CertificateDataNs, DateTime.UtcNow.ToString("o"));
            Add(answer, root, "ResponseCode", CertificateDataNs, granted && csr.Verify() ? "00" : "30");
            Add(answer, root, "ResponseText", CertificateDataNs, granted && csr.Verify() ? "OK" : "Authentication failed");
            if (granted && csr.Verify())
            {
                BcCertificate issued = Server.Ca.Issue(csr.GetCertificationRequestInfo().Subject, csr.GetPublicKey(), DateTime.UtcNow.AddYears(2), false, null, KeyUsage.DigitalSignature | KeyUsage.NonRepudiation);
                File.AppendAllText(Path.Combine(Server.DataFolder, "nordea", customerId, "certificates"), new X509Certificate2(issued.GetEncoded()).SerialNumber + Environment.NewLine);
                XmlElement certificate = Add(answer, Add(answer, root, "Certificates", CertificateDataNs), "Certificate", CertificateDataNs);
                Add(answer, certificate, "Name", CertificateDataNs, issued.SubjectDN.ToString());
                Add(answer, certificate, "Certificate", CertificateDataNs, Convert.ToBase64String(issued.GetEncoded()));
                Add(answer, certificate, "CertificateFormat", CertificateDataNs, "X509");
            }

            XmlDocument response = new XmlDocument();
            XmlElement body = Add(response, Add(response, response, "soapenv:Envelope", SoapNs), "soapenv:Body", SoapNs);
            XmlElement output = Add(response, body, "cer:getCertificateout", CertificateServiceNs);
            XmlElement header = Add(response, output, "cer:ResponseHeader", CertificateServiceNs);
            Add(response, header, "cer:SenderId", CertificateServiceNs, envelope.SelectSingleNode("//cer:RequestHeader/cer:SenderId", ns)?.InnerText);
            Add(response, header, "cer:RequestId", CertificateServiceNs, envelope.SelectSingleNode("//cer:RequestHeader/cer:RequestId", ns)?.InnerText);
            Add(response, header, "cer:Timestamp", CertificateServiceNs, DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"));
            Add(response, output, "cer:ApplicationResponse", CertificateServiceNs, Convert.ToBase64String(Encoding.UTF8.GetBytes(answer.OuterXml)));
            return response;
        }

        /// <summary>
        /// The customer certificate, when this stand-in's CA issued it and it is in force; else null.
        /// </summary>
        private X509Certificate2 Issued(byte[] der)
        {
            try
            {
                BcCertificate certificate = new X509CertificateParser().ReadCertificate(der);
                certificate.CheckValidity();
                certificate.Verify(Server.Ca.Certificate.GetPublicKey());
                return new X509Certificate2(der);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Whether the bank issued the certificate for the customer.
        /// </summary>
        private bool IssuedFor(string customerId, X509Certificate2 certificate)
        {
            string serials = Path.Combine(Server.DataFolder, "nordea", customerId, "certificates");
            return File.Exists(serials) && File.ReadAllLines(serials).Contains(certificate.SerialNumber, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The bank's signing certificate, issued by the test CA on first use.
        /// </summary>
        private X509Certificate2 Bank
        {
            get
            {
                // The key and the certificate are made anew in each process, so every run signs
                // with a different bank certificate; Nordea's own signing certificate stays the
                // same from one request to the next.
                if (bankCertificate == null)
                {
                    Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair key = Server.Ca.NewKey(2048);
                    bankCertificate = Server.Ca.WithKey(Server.Ca.Issue(new X509Name("CN=Bank, C=FI"), key.Public, DateTime.UtcNow.AddYears(2), false, null, KeyUsage.DigitalSignature), key.Private);
                }
                return bankCertificate;
            }
        }

        /// <summary>
        /// The document, as its text reads, signed with the bank's certificate: the element with the given
        /// id, the signature in the WS-Security header; or ("") the whole document, the signature enveloped.
        /// </summary>
        private XmlDocument Signed(XmlDocument built, string reference)
        {
            XmlDocument document = Load(built.OuterXml);
            XmlNode into = reference.Length == 0 ? document.DocumentElement : document.GetElementsByTagName("Security", WsseNs)[0];
            SignedXml signedXml = new WsuSignedXml(document) { SigningKey = Bank.PrivateKey };
            signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
            signedXml.SignedInfo.SignatureMethod = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
            Reference signed = new Reference(reference) { DigestMethod = "http://www.w3.org/2001/04/xmlenc#sha256" };
            if (reference.Length == 0)
                signed.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signed.AddTransform(new XmlDsigExcC14NTransform());
            signedXml.AddReference(signed);
            signedXml.KeyInfo.AddClause(new KeyInfoX509Data(Bank));
            signedXml.ComputeSignature();
            into.AppendChild(document.ImportNode(signedXml.GetXml(), true));
            return document;
        }

        private static bool Verify(XmlDocument document, XmlElement signature, X509Certificate2 certificate)
        {
            SignedXml signedXml = new WsuSignedXml(document);
            signedXml.LoadXml(signature);
            return signedXml.CheckSignature(certificate.PublicKey.Key);
        }

        private static XmlDocument Load(string xml)
        {
            XmlDocument document = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
            document.LoadXml(xml);
            return document;
        }

        private static XmlNamespaceManager Namespaces(XmlDocument document)
        {
            XmlNamespaceManager ns = new XmlNamespaceManager(document.NameTable);
            ns.AddNamespace("soapenv", SoapNs);
            ns.AddNamespace("wsse", WsseNs);
            ns.AddNamespace("ds", SignedXml.XmlDsigNamespaceUrl);
            ns.AddNamespace("mod", ModelNs);
            ns.AddNamespace("c2b", FileDataNs);
            ns.AddNamespace("cer", CertificateServiceNs);
            ns.AddNamespace("bxd", CertificateDataNs);
            return ns;
        }

        private static XmlElement Add(XmlDocument document, XmlNode parent, string name, string ns, string text = null)
        {
            XmlElement element = document.CreateElement(name, ns);
            if (text != null)
                element.InnerText = text;
            parent.AppendChild(element);
            return element;
        }

        /// <summary>
        /// Resolves references to wsu:Id attributes too, as WS-Security signs them.
        /// </summary>
        private class WsuSignedXml : SignedXml
        {
            public WsuSignedXml(XmlDocument document)
                : base(document)
            {
            }

            public override XmlElement GetIdElement(XmlDocument document, string idValue)
            {
                XmlNamespaceManager ns = new XmlNamespaceManager(document.NameTable);
                ns.AddNamespace("wsu", WsuNs);
                return base.GetIdElement(document, idValue) ?? document.SelectSingleNode("//*[@wsu:Id='" + idValue + "']", ns) as XmlElement;
            }
        }
    }
}
