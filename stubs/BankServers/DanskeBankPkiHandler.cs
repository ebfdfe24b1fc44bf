// Stand-in for Danske Bank's PKI service businessws.danskebank.com (part of stubs/BankServers).
namespace BankServers
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Cryptography.Xml;
    using System.Text;
    using System.Xml;
    using Org.BouncyCastle.Crypto;
    using Org.BouncyCastle.Crypto.Parameters;
    using Org.BouncyCastle.OpenSsl;
    using Org.BouncyCastle.Pkcs;
    using Org.BouncyCastle.Security;
    using BcCertificate = Org.BouncyCastle.X509.X509Certificate;
    using X509Name = Org.BouncyCastle.Asn1.X509.X509Name;
    using KeyUsage = Org.BouncyCastle.Asn1.X509.KeyUsage;

    /// <summary>
    /// businessws.danskebank.com/ra/pkiservice.asmx: Danske Bank's PKI service as 005's PKIWS calls it
    /// (SOAP 1.1, the operation in SOAPAction). Its folder "danskebank" in the data folder holds its own
    /// bank root DBGROOT, the bank encryption and signing certificates issued under it, and the customer
    /// CA that issues the customers' certificates, each with its key. The bank supplies its root, the
    /// DBGROOT.cer that a run puts beside Dalrodex.dll: GET /DBGROOT.cer answers it. The run gives it each
    /// customer's PIN as "&lt;customerId&gt;.pin", and may give the days a customer certificate lasts in
    /// "certificate-days" (720 without it). Answers are signed with the bank signing key; errors come
    /// back as pkif:PKIFactoryServiceFault.
    /// </summary>
    public class DanskeBankPkiHandler : HostHandler
    {
        private const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string Pkif = "http://danskebank.dk/PKI/PKIFactoryService";
        private const string Elements = "http://danskebank.dk/PKI/PKIFactoryService/elements";

        private readonly object sync = new object();
        private KeyedCertificate root;
        private KeyedCertificate encryption;
        private KeyedCertificate signing;
        private KeyedCertificate customerCa;

        public override void Handle(Request request, Response response)
        {
            Load();
            if (request.Path.Equals("/DBGROOT.cer", StringComparison.OrdinalIgnoreCase))
            {
                response.ContentType = "application/pkix-cert";
                response.Body = root.Certificate.GetEncoded();
                return;
            }
            if (!request.Path.StartsWith("/ra/pkiservice.asmx", StringComparison.OrdinalIgnoreCase))
            {
                response.Status = 404;
                response.ContentType = "text/plain";
                response.Text("No service at " + request.Path + "\n");
                return;
            }
            XmlDocument soap = new XmlDocument();
            soap.PreserveWhitespace = true;
            soap.LoadXml(request.BodyText);
            XmlNamespaceManager ns = new XmlNamespaceManager(soap.NameTable);
            ns.AddNamespace("pkif", Pkif);
            ns.AddNamespace("elem", Elements);
            string operation = (request.Header("SOAPAction") ?? "").Trim('"');
            XmlDocument answer;
            try
            {
                if (operation == "GetBankCertificate")
                    answer = GetBankCertificate(soap, ns);
                else if (operation == "CreateCertificate" || operation == "RenewCertificate")
                    answer = IssueCertificates(operation, Decrypt(soap));
                else
                    throw new PkiFault("10", "Unknown operation " + operation);
            }
            catch (PkiFault fault)
            {
                answer = Fault(fault.Code, fault.Message);
            }
            // PKIWS reads a fault from the body of the answer, so faults come with status 200 too.
            response.Text(answer.OuterXml);
        }

        private XmlDocument GetBankCertificate(XmlDocument soap, XmlNamespaceManager ns)
        {
            XmlNode serial = soap.SelectSingleNode("//elem:GetBankCertificateRequest/elem:BankRootCertificateSerialNo", ns);
            if (serial == null || serial.InnerText.Trim() != root.Certificate.SerialNumber.ToString())
                throw new PkiFault("20", "Unknown bank root certificate serial number");
            return Answer("GetBankCertificate", soap.SelectSingleNode("//pkif:RequestHeader/pkif:CustomerId", ns)?.InnerText,
                "BankEncryptionCert", Base64(encryption.Certificate),
                "BankSigningCert", Base64(signing.Certificate),
                "BankRootCert", Base64(root.Certificate));
        }

        /// <summary>
        /// Create: the PIN given for the customer must match. Renew: the request must be signed with a
        /// signing certificate this bank issued to the customer and that is still valid.
        /// </summary>
        private XmlDocument IssueCertificates(string operation, XmlDocument request)
        {
            XmlNamespaceManager ns = new XmlNamespaceManager(request.NameTable);
            ns.AddNamespace("elem", Elements);
            string customerId = Text(request, ns, "CustomerId");
            if (operation == "CreateCertificate")
            {
                string pinFile = Path.Combine(Folder, customerId + ".pin");
                if (!File.Exists(pinFile) || File.ReadAllText(pinFile).Trim() != Text(request, ns, "PIN"))
                    throw new PkiFault("30", "Invalid PIN for customer " + customerId);
            }
            else if (!SignedByCustomer(request, customerId))
            {
                throw new PkiFault("31", "The request is not signed with a valid signing certificate of customer " + customerId);
            }
            string daysFile = Path.Combine(Folder, "certificate-days");
            DateTime notAfter = DateTime.UtcNow.AddDays(File.Exists(daysFile) ? int.Parse(File.ReadAllText(daysFile).Trim()) : 720);
            return Answer(operation, customerId,
                "EncryptionCert", Base64(Issue(Text(request, ns, "EncryptionCertPKCS10"), notAfter, KeyUsage.KeyEncipherment | KeyUsage.DataEncipherment)),
                "SigningCert", Base64(Issue(Text(request, ns, "SigningCertPKCS10"), notAfter, KeyUsage.DigitalSignature | KeyUsage.NonRepudiation)),
                "CACert", Base64(customerCa.Certificate));
        }

        private BcCertificate Issue(string pkcs10, DateTime notAfter, int keyUsage)
        {
            Pkcs10CertificationRequest request;
            try
            {
                request = new Pkcs10CertificationRequest(Convert.FromBase64String(pkcs10));
                if (!request.Verify())
                    throw new PkiFault("32", "A certificate request is not signed with its own key");
            }
            catch (Exception ex) when (ex is FormatException || ex is IOException || ex is ArgumentException || ex is InvalidCastException)
            {
                throw new PkiFault("32", "A certificate request is not a PKCS#10 request");
            }
            return Server.Ca.Issue(request.GetCertificationRequestInfo().Subject, request.GetPublicKey(), notAfter, false, null, keyUsage, customerCa.Certificate.SubjectDN, customerCa.Key);
        }

        private bool SignedByCustomer(XmlDocument request, string customerId)
        {
            XmlNodeList signatures = request.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            if (signatures.Count == 0)
                return false;
            SignedXml signedXml = new SignedXml(request);
            signedXml.LoadXml((XmlElement)signatures[0]);
            foreach (KeyInfoClause clause in signedXml.KeyInfo)
            {
                KeyInfoX509Data data = clause as KeyInfoX509Data;
                if (data == null || data.Certificates == null)
                    continue;
                foreach (X509Certificate certificate in data.Certificates)
                {
                    BcCertificate signer = DotNetUtilities.FromX509Certificate(certificate);
                    try
                    {
                        signer.Verify(customerCa.Certificate.GetPublicKey());
                    }
                    catch (GeneralSecurityException)
                    {
                        continue;
                    }
                    if (signer.IsValidNow && signer.SubjectDN.Equivalent(new X509Name("CN=" + customerId + "Sign"))
                        && signedXml.CheckSignature(new X509Certificate2(certificate), true))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The request element that PKIWS encrypted (3DES, its key wrapped with RSA 1.5 to the bank
        /// encryption certificate), as a document of its own.
        /// </summary>
        private XmlDocument Decrypt(XmlDocument soap)
        {
            XmlElement element = soap.GetElementsByTagName("EncryptedData", EncryptedXml.XmlEncNamespaceUrl)[0] as XmlElement;
            if (element == null)
                throw new PkiFault("11", "The request holds no encrypted data");
            try
            {
                EncryptedData data = new EncryptedData();
                data.LoadXml(element);
                TripleDES key = TripleDES.Create();
                foreach (KeyInfoClause clause in data.KeyInfo)
                {
                    if (clause is KeyInfoEncryptedKey)
                        key.Key = EncryptedXml.DecryptKey(((KeyInfoEncryptedKey)clause).EncryptedKey.CipherData.CipherValue, Rsa(encryption.Key), false);
                }
                XmlDocument request = new XmlDocument();
                request.PreserveWhitespace = true;
                request.LoadXml(Encoding.UTF8.GetString(new EncryptedXml().DecryptData(data, key)));
                return request;
            }
            catch (CryptographicException ex)
            {
                throw new PkiFault("12", "The request can't be decrypted with the bank encryption key: " + ex.Message);
            }
        }

        /// <summary>
        /// pkif:&lt;operation&gt;Out with a response header and elem:&lt;operation&gt;Response holding the
        /// values, signed (enveloped, the whole document) with the bank signing key.
        /// </summary>
        private XmlDocument Answer(string operation, string customerId, params string[] namesAndValues)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement output = Add(Add(Add(doc, "soap", "Envelope", Soap), "soap", "Body", Soap), "pkif", operation + "Out", Pkif);
            XmlElement header = Add(output, "pkif", "ResponseHeader", Pkif);
            Add(header, "pkif", "SenderId", Pkif).InnerText = "DanskeBank";
            Add(header, "pkif", "CustomerId", Pkif).InnerText = customerId;
            Add(header, "pkif", "Timestamp", Pkif).InnerText = DateTime.UtcNow.ToString("o");
            XmlElement result = Add(output, "elem", operation + "Response", Elements);
            for (int i = 0; i < namesAndValues.Length; i += 2)
                Add(result, "elem", namesAndValues[i], Elements).InnerText = namesAndValues[i + 1];

            SignedXml signedXml = new SignedXml(doc);
            signedXml.SigningKey = Rsa(signing.Key);
            signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
            Reference reference = new Reference("");
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            reference.AddTransform(new XmlDsigExcC14NTransform());
            signedXml.AddReference(reference);
            signedXml.KeyInfo = new KeyInfo();
            signedXml.KeyInfo.AddClause(new KeyInfoX509Data(new X509Certificate2(signing.Certificate.GetEncoded())));
            signedXml.ComputeSignature();
            result.AppendChild(doc.ImportNode(signedXml.GetXml(), true));
            return doc;
        }

        private static XmlDocument Fault(string code, string text)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement fault = Add(Add(Add(doc, "soap", "Envelope", Soap), "soap", "Body", Soap), "soap", "Fault", Soap);
            Add(fault, null, "faultcode", null).InnerText = "soap:Server";
            Add(fault, null, "faultstring", null).InnerText = text;
            XmlElement detail = Add(Add(fault, null, "detail", null), "pkif", "PKIFactoryServiceFault", Pkif);
            Add(detail, "pkif", "ReturnCode", Pkif).InnerText = code;
            Add(detail, "pkif", "ReturnText", Pkif).InnerText = text;
            return doc;
        }

        private static XmlElement Add(XmlNode parent, string prefix, string name, string ns)
        {
            XmlDocument doc = parent as XmlDocument ?? parent.OwnerDocument;
            return (XmlElement)parent.AppendChild(doc.CreateElement(prefix, name, ns));
        }

        private static string Text(XmlDocument request, XmlNamespaceManager ns, string name)
        {
            XmlNode node = request.SelectSingleNode("/*/elem:" + name, ns);
            if (node == null)
                throw new PkiFault("13", "The request has no " + name);
            return node.InnerText.Trim();
        }

        private static string Base64(BcCertificate certificate)
        {
            return Convert.ToBase64String(certificate.GetEncoded());
        }

        private static RSA Rsa(AsymmetricKeyParameter key)
        {
            RSA rsa = RSA.Create();
            rsa.ImportParameters(DotNetUtilities.ToRSAParameters((RsaPrivateCrtKeyParameters)key));
            return rsa;
        }

        private string Folder
        {
            get { return Path.Combine(Server.DataFolder, "danskebank"); }
        }

        /// <summary>
        /// The bank's certificates and keys from its folder, made on first use.
        /// </summary>
        private void Load()
        {
            lock (sync)
            {
                if (root != null)
                    return;
                Directory.CreateDirectory(Folder);
                DateTime notAfter = DateTime.UtcNow.AddYears(10);
                int caUsage = KeyUsage.KeyCertSign | KeyUsage.CrlSign;
                X509Name rootName = new X509Name("CN=DBGROOT");
                root = LoadOrMake("DBGROOT", key => Server.Ca.Issue(rootName, key.Public, notAfter, true, null, caUsage, rootName, key.Private));
                encryption = LoadOrMake("bankencr", key => Server.Ca.Issue(new X509Name("CN=DanskeBank Encryption"), key.Public, notAfter, false, null, KeyUsage.KeyEncipherment | KeyUsage.DataEncipherment, root.Certificate.SubjectDN, root.Key));
                signing = LoadOrMake("banksign", key => Server.Ca.Issue(new X509Name("CN=DanskeBank Signing"), key.Public, notAfter, false, null, KeyUsage.DigitalSignature | KeyUsage.NonRepudiation, root.Certificate.SubjectDN, root.Key));
                customerCa = LoadOrMake("customerca", key => Server.Ca.Issue(new X509Name("CN=DanskeBank Customer CA"), key.Public, notAfter, true, null, caUsage, root.Certificate.SubjectDN, root.Key));
            }
        }

        private KeyedCertificate LoadOrMake(string name, Func<AsymmetricCipherKeyPair, BcCertificate> issue)
        {
            string certificateFile = Path.Combine(Folder, name + ".cer");
            string keyFile = Path.Combine(Folder, name + ".key");
            if (File.Exists(certificateFile) && File.Exists(keyFile))
            {
                using (StreamReader reader = new StreamReader(keyFile))
                    return new KeyedCertificate(new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(File.ReadAllBytes(certificateFile)), ((AsymmetricCipherKeyPair)new PemReader(reader).ReadObject()).Private);
            }
            AsymmetricCipherKeyPair key = Server.Ca.NewKey(2048);
            KeyedCertificate made = new KeyedCertificate(issue(key), key.Private);
            File.WriteAllBytes(certificateFile, made.Certificate.GetEncoded());
            using (StreamWriter writer = new StreamWriter(keyFile))
                new PemWriter(writer).WriteObject(key.Private);
            return made;
        }

        private class KeyedCertificate
        {
            public KeyedCertificate(BcCertificate certificate, AsymmetricKeyParameter key)
            {
                Certificate = certificate;
                Key = key;
            }

            public BcCertificate Certificate { get; }

            public AsymmetricKeyParameter Key { get; }
        }

        private class PkiFault : Exception
        {
            public PkiFault(string code, string message)
                : base(message)
            {
                Code = code;
            }

            public string Code { get; }
        }
    }
}
