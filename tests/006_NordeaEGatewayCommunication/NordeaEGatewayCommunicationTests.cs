/*
 * Runs each job of NordeaEGatewayCommunicationModule against the BankServers fixture, through both
 * the XmlDocument (_NET) and COM DOMDocument30 (_COM) entry points, moving documents between them
 * with the Com and Net helpers. Key() builds the key XML from a certificate of a chosen lifetime
 * and the shared activation Code. Tests seed the bank side by writing files under Bank(...) paths,
 * keyed by file type and file reference, then check what the module leaves there or returns.
 * Refusals are read from the "message" element, or the "ResponseCode" element on success, and
 * compared with numbers.
 */
namespace Tests.NordeaEGatewayCommunication
{
    using System;
    using System.IO;
    using System.Security.Cryptography.X509Certificates;
    using System.Xml;
    using MSXML2;
    using Org.BouncyCastle.Asn1.X509;
    using Xunit;
    using Module = global::NordeaEGatewayCommunication.NordeaEGatewayCommunicationModule;

    /// <summary>
    /// Each job against the Nordea stand-in (stubs/BankServers), with the key XML that carries the
    /// certificate (isThreeSixtyFive) unless a test says otherwise.
    /// </summary>
    [Collection("BankServers")]
    public class NordeaEGatewayCommunicationTests : NordeaTestBase
    {
        private readonly Module module = new Module(true);

        public NordeaEGatewayCommunicationTests(BankServersFixture fixture)
            : base(fixture)
        {
        }

        private XmlDocument Key(int days = 365)
        {
            // A 365-day certificate by default; the renewal tests pass 10 and 40 days to land on
            // either side of the 30-day limit.
            return module.BuildCertificateXml(Certificate(days), Code);
        }

        [Fact]
        public void GetCertificateWithTheActivationCode()
        {
            // The bank only accepts the code stored here, so the "0000" in the next test is
            // refused with "30".
            File.WriteAllText(Bank("activationcode"), Code);
            XmlDocument key = module.GetCertificate(customer, "Test Holder", Code, "DK");
            // custcertificate holds a base64 PKCS#12 with an empty password, and it must carry the
            // private key.
            X509Certificate2 certificate = new X509Certificate2(Convert.FromBase64String(Text(key, "custcertificate")), "");
            Assert.True(certificate.HasPrivateKey);
            Assert.Contains("CN=BankServers Test CA", certificate.Issuer);
            Assert.Contains("CN=Test Holder", certificate.Subject);
        }

        [Fact]
        public void GetCertificateWithAWrongCodeIsRefused()
        {
            File.WriteAllText(Bank("activationcode"), Code);
            Assert.Equal("30", Text(module.GetCertificate(customer, "Test Holder", "0000", "DK"), "message"));
        }

        [Fact]
        public void GetCertificateComPutsTheCertificateInTheStore()
        {
            File.WriteAllText(Bank("activationcode"), Code);
            DOMDocument30 key = module.GetCertificate_COM(customer, "Test Holder", Code, "DK");
            // Through COM, custcertificate holds the serial number of a certificate put in the
            // current user's My store; a fresh Module() then uses that key for GetUserInfo_COM.
            string serial = Text(Net(key), "custcertificate");
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            Assert.Single(store.Certificates.Find(X509FindType.FindBySerialNumber, serial, false));
            Assert.Contains("camt.053.001.02", new Module().GetUserInfo_COM(ref key, customer, "NORDEA").xml);
        }

        [Fact]
        public void SendFileNetLeavesTheFileWithTheBank()
        {
            XmlDocument key = Key();
            // The key is passed by ref because the module can swap in a renewed certificate, as
            // the renewal test shows.
            XmlDocument answer = module.SendFile_NET(ref key, customer, Xml(Payment), "T1", "pain.001.001.03", "NORDEA");
            Assert.Equal("00", Text(answer, "ResponseCode"));
            // The bank keeps a sent file under its file type, named by the returned FileReference
            // plus ".xml".
            Assert.Equal(Payment, File.ReadAllText(Bank("pain.001.001.03", Text(answer, "FileReference") + ".xml")));
        }

        [Fact]
        public void SendFileComLeavesTheFileWithTheBank()
        {
            DOMDocument30 key = Com(Key());
            XmlDocument answer = Net(module.SendFile_COM(ref key, customer, Com(Xml(Payment)), "T1", "pain.001.001.03", "NORDEA"));
            Assert.Equal(Payment, File.ReadAllText(Bank("pain.001.001.03", Text(answer, "FileReference") + ".xml")));
        }

        [Fact]
        public void SendFileOfATypeTheBankDoesNotTakeIsRefused()
        {
            XmlDocument key = Key();
            // The bank refuses to take a camt.053.001.02 upload, with "21".
            Assert.Equal("21", Text(module.SendFile_NET(ref key, customer, Xml(Payment), "T1", "camt.053.001.02", "NORDEA"), "message"));
        }

        [Fact]
        public void ACertificateTheBankDidNotIssueIsRefused()
        {
            var key = fixture.Server.Ca.NewKey(1024);
            X509Name name = new X509Name("CN=Test Holder, C=DK");
            // Issued with the same name as subject and issuer and signed by its own private key,
            // so the bank did not issue it; the answer mentions "500" and no file-type folder is
            // created.
            XmlDocument keyXml = module.BuildCertificateXml(fixture.Server.Ca.WithKey(fixture.Server.Ca.Issue(name, key.Public, DateTime.UtcNow.AddDays(365), false, null, null, name, key.Private), key.Private), Code);
            Assert.Contains("500", Text(module.SendFile_NET(ref keyXml, customer, Xml(Payment), "T1", "pain.001.001.03", "NORDEA"), "message"));
            Assert.False(Directory.Exists(Bank("pain.001.001.03")));
            XmlDocument anotherCustomers = Key();
            // A valid certificate used with an unknown random 8-character customer ID is refused
            // with "30".
            Assert.Equal("30", Text(module.SendFile_NET(ref anotherCustomers, Guid.NewGuid().ToString("N").Substring(0, 8), Xml(Payment), "T1", "pain.001.001.03", "NORDEA"), "message"));
        }

        [Fact]
        public void AnAnswerSignedWithACertificateNoTrustedCaIssuedIsRefused()
        {
            XmlDocument key = Key();
            // For the length of the action the bank signs its answers with a self-signed
            // certificate for that host, which the module must reject with "1008".
            WithSelfSignedBank("filetransfer.nordea.com", () => Assert.Equal("1008", Text(module.GetUserInfo_NET(ref key, customer, "NORDEA"), "message")));
        }

        [Fact]
        public void GetFileListNetListsTheNewFiles()
        {
            File.WriteAllText(Bank("camt.053.001.02", "S1.xml"), Statement);
            File.WriteAllText(Bank("camt.053.001.02", "S2.xml"), Statement);
            // A ".downloaded" marker makes S2 old, so the "NEW" list holds only S1.
            File.WriteAllText(Bank("camt.053.001.02", "S2.downloaded"), "");
            XmlDocument key = Key();
            XmlDocument answer = module.GetFileList_NET(ref key, customer, "NEW", "T1", "camt.053.001.02", "NORDEA");
            Assert.Equal("S1", Text(answer, "FileReference"));
            Assert.Single(answer.GetElementsByTagName("FileDescriptor"));
        }

        [Fact]
        public void GetFileListComListsTheFiles()
        {
            File.WriteAllText(Bank("camt.053.001.02", "S1.xml"), Statement);
            DOMDocument30 key = Com(Key());
            Assert.Equal("S1", Text(Net(module.GetFileList_COM(ref key, customer, "ALL", "T1", "camt.053.001.02", "NORDEA")), "FileReference"));
        }

        [Fact]
        public void GetUserInfoNetAnswersTheFileTypes()
        {
            XmlDocument key = Key();
            Assert.Contains("pain.001.001.03", module.GetUserInfo_NET(ref key, customer, "NORDEA").OuterXml);
        }

        [Fact]
        public void GetUserInfoComAnswersTheFileTypes()
        {
            DOMDocument30 key = Com(Key());
            Assert.Contains("camt.053.001.02", module.GetUserInfo_COM(ref key, customer, "NORDEA").xml);
        }

        [Fact]
        public void GetFilesNetReturnsEachFile()
        {
            File.WriteAllText(Bank("camt.053.001.02", "S1.xml"), Statement);
            File.WriteAllText(Bank("camt.053.001.02", "S2.xml"), Payment);
            XmlDocument key = Key();
            // The requested references come back in request order, and fetching S1 leaves a
            // ".downloaded" marker next to it.
            XmlDocument answer = module.GetFiles_NET(ref key, customer, "ALL", "T1", Xml("<Files><File>S1</File><File>S2</File></Files>"), "camt.053.001.02", "NORDEA");
            XmlNodeList files = answer.GetElementsByTagName("File");
            Assert.Equal(2, files.Count);
            Assert.Contains("STMT-1", files[0].InnerText);
            Assert.Contains("PAY-1", files[1].InnerText);
            Assert.True(File.Exists(Bank("camt.053.001.02", "S1.downloaded")));
        }

        [Fact]
        public void GetFilesComReturnsTheFile()
        {
            File.WriteAllText(Bank("camt.053.001.02", "S1.xml"), Statement);
            DOMDocument30 key = Com(Key());
            Assert.Contains("STMT-1", Text(Net(module.GetFiles_COM(ref key, customer, "ALL", "T1", Com(Xml("<Files><File>S1</File></Files>")), "camt.053.001.02", "NORDEA")), "File"));
        }

        [Fact]
        public void GetFilesOfAFileTheBankDoesNotHoldIsRefused()
        {
            XmlDocument key = Key();
            // A reference the bank does not hold is refused with "26".
            Assert.Equal("26", Text(module.GetFiles_NET(ref key, customer, "ALL", "T1", Xml("<Files><File>NONE</File></Files>"), "camt.053.001.02", "NORDEA"), "message"));
        }

        [Fact]
        public void ACertificateThatExpiresWithin30DaysIsRenewed()
        {
            XmlDocument key = Key(10);
            Assert.Contains("pain.001.001.03", module.GetUserInfo_NET(ref key, customer, "NORDEA").OuterXml);
            // A 10-day certificate gets renewed during the call and written back through ref, so
            // afterwards the check no longer reports that it is near expiry.
            Assert.False(module.CheckCertificateExpiration_COM(Com(key)));
        }

        [Fact]
        public void CheckCertificateExpirationCom()
        {
            // True at 10 days left, false at 40.
            Assert.True(module.CheckCertificateExpiration_COM(Com(Key(10))));
            Assert.False(module.CheckCertificateExpiration_COM(Com(Key(40))));
        }

        [Fact]
        public void GetDocumentFromNode()
        {
            // The statement is escaped into a File element's text; GetDocumentFromNode must parse
            // it back into a document with its Id.
            DOMDocument30 node = Com(Xml("<File>" + System.Security.SecurityElement.Escape(Statement) + "</File>"));
            Assert.Equal("STMT-1", Text(Net(module.GetDocumentFromNode(node)), "Id"));
        }

        [Fact]
        public void BuildCertificateXmlCarriesTheCertificateWithItsKey()
        {
            X509Certificate2 certificate = Certificate(365);
            XmlDocument key = module.BuildCertificateXml(certificate, Code);
            X509Certificate2 carried = new X509Certificate2(Convert.FromBase64String(Text(key, "custcertificate")), "");
            // Same thumbprint and a private key mean the certificate travels intact inside the
            // XML, along with the password in custcertificatepw.
            Assert.Equal(certificate.Thumbprint, carried.Thumbprint);
            Assert.True(carried.HasPrivateKey);
            Assert.Equal(Code, Text(key, "custcertificatepw"));
        }
    }
}
