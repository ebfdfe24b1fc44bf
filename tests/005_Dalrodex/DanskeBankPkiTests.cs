/*
 * Tests certificate enrollment and renewal for the EDIWS and PKIWS classes against the bank server
 * of the shared BankServers fixture. The fixture points WebRequest's default proxy at that local
 * server, so the root certificate download and every bank call reach it. Files in the server's
 * danskebank folder steer the server: <customer>.pin holds the accepted PIN and certificate-days
 * sets how long issued certificates last. Tests in one xUnit collection don't run in parallel, so
 * these shared files and the CurrentUser certificate stores are never used by two tests at once.
 */
namespace Tests.Dalrodex
{
    using System;
    using System.IO;
    using System.Net;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Xml;
    using global::Dalrodex.DB.WS;
    using Xunit;

    /// <summary>
    /// EDIWS and PKIWS against the Danske Bank PKI stand-in, with the bank's DBGROOT.cer put beside
    /// Dalrodex.dll as the bank supplies it.
    /// </summary>
    [Collection("BankServers")]
    public class DanskeBankPkiTests : IDisposable
    {
        private readonly BankServersFixture servers;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "dalrodex-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The root certificate is expected beside the assembly that holds EDIWS, so the file is
        /// written there and not in the test's folder.
        /// </summary>
        private readonly string rootFile = Path.Combine(Path.GetDirectoryName(typeof(EDIWS).Assembly.Location), "DBGROOT.cer");

        public DanskeBankPkiTests(BankServersFixture servers)
        {
            this.servers = servers;
            Directory.CreateDirectory(folder);
            // With an empty name, BankFile gives the danskebank folder itself, so this creates
            // that folder.
            Directory.CreateDirectory(BankFile(""));
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
            // Removing the root file and the lifetime file means the next test starts without
            // them. File.Delete does nothing if a file is already gone.
            File.Delete(rootFile);
            File.Delete(BankFile("certificate-days"));
        }

        private string BankFile(string name)
        {
            return Path.Combine(servers.Server.DataFolder, "danskebank", name);
        }

        private void SupplyRoot()
        {
            // The proxy is set explicitly to the default proxy, which the fixture points at the
            // local server.
            new WebClient { Proxy = WebRequest.DefaultWebProxy }.DownloadFile("http://businessws.danskebank.com/DBGROOT.cer", rootFile);
        }

        /// <summary>
        /// Enrolls a new customer with certificates that last the given days; returns its settings document.
        /// </summary>
        private XmlDocument Enroll(string customerId, int days = 720)
        {
            SupplyRoot();
            // The bank server accepts this PIN for the customer. Enroll then sends the same PIN,
            // so enrollment is expected to succeed.
            File.WriteAllText(BankFile(customerId + ".pin"), "4711");
            // The lifetime file applies only to this enrollment. It is deleted right after, so
            // later enrollments get the server's default lifetime.
            File.WriteAllText(BankFile("certificate-days"), days.ToString());
            XmlDocument certXml = new XmlDocument();
            XmlDocument resultXml = new XmlDocument();
            // The result document is used as the assert message, so a failed enrollment shows the
            // bank's answer.
            Assert.True(new EDIWS().InitiateCertificates(ref certXml, customerId, "4711", ref resultXml, Path.Combine(folder, customerId + ".xml")), resultXml.OuterXml);
            File.Delete(BankFile("certificate-days"));
            return certXml;
        }

        private static string Serial(XmlDocument certXml, string name)
        {
            return certXml.SelectSingleNode("/settings/" + name).InnerText;
        }

        /// <summary>
        /// A store opened without a name is the personal ('My') store. Indexing [0] throws if no
        /// certificate has that serial.
        /// </summary>
        private static X509Certificate2 FromMy(string serial)
        {
            X509Store store = new X509Store(StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            return store.Certificates.Find(X509FindType.FindBySerialNumber, serial, false)[0];
        }

        private static bool Init(ref XmlDocument certXml, string customerId)
        {
            StringBuilder log = new StringBuilder();
            return new PKIWS(ref log).Init(ref certXml, "", customerId);
        }

        [Fact]
        public void RootCerInstalledTakesTheBanksRootFromBesideTheAssembly()
        {
            // Deletes both the file and every DBGROOT certificate in the CurrentUser root store,
            // so RootCerInstalled starts from nothing.
            File.Delete(rootFile);
            X509Store root = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            root.Open(OpenFlags.ReadWrite);
            root.RemoveRange(root.Certificates.Find(X509FindType.FindBySubjectName, "DBGROOT", false));
            Assert.False(new EDIWS().RootCerInstalled());

            SupplyRoot();
            Assert.True(new EDIWS().RootCerInstalled());
            root = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            root.Open(OpenFlags.ReadOnly);
            // Exactly one DBGROOT is expected afterwards, so RootCerInstalled installs the file
            // beside the assembly into the root store without adding a copy.
            Assert.Single(root.Certificates.Find(X509FindType.FindBySubjectName, "DBGROOT", false));
        }

        [Fact]
        public void CertInitiatedLooksForTheCustomersSettingsFile()
        {
            // A file named after the customer in the folder is enough, even an empty settings
            // element.
            File.WriteAllText(Path.Combine(folder, "C7.xml"), "<settings/>");
            EDIWS ediws = new EDIWS();
            Assert.True(ediws.CertInitiated("C7", folder));
            Assert.False(ediws.CertInitiated("C8", folder));
            // A blank folder counts as not initiated, even though C7.xml exists in the real
            // folder.
            Assert.False(ediws.CertInitiated("C7", "  "));
        }

        [Fact]
        public void GetLogEntryGivesTheCallsLog()
        {
            EDIWS ediws = new EDIWS();
            ediws.CertInitiated("C7", folder);
            string log = ediws.GetLogEntry().DocumentElement.InnerText;
            Assert.Contains("EDIWS CertInitiated started", log);
            // The log records the customer and the boolean result of the check.
            Assert.Contains("exists for C7 with result False", log);
        }

        [Fact]
        public void InitiateCertificatesInstallsTheCertificatesAndSavesTheSettings()
        {
            XmlDocument certXml = Enroll("E1");

            XmlDocument saved = new XmlDocument();
            saved.Load(Path.Combine(folder, "E1.xml"));
            // The settings returned by reference and the saved C7-style file must be identical.
            Assert.Equal(certXml.OuterXml, saved.OuterXml);
            X509Certificate2 sign = FromMy(Serial(certXml, "custsign"));
            Assert.Equal("CN=E1Sign", sign.Subject);
            Assert.Equal("CN=E1Encr", FromMy(Serial(certXml, "custencr")).Subject);
            // Enrollment installs three certificates in the personal store: the customer's signing
            // and encryption certificates and the bank's encryption certificate.
            Assert.Equal("CN=DanskeBank Encryption", FromMy(Serial(certXml, "bankencr")).Subject);
            Assert.NotNull(certXml.SelectSingleNode("/settings/bankcertupdate"));
            Assert.True(new EDIWS().CertInitiated("E1", folder));
        }

        [Fact]
        public void InitiateCertificatesWithAWrongPinIsRefused()
        {
            SupplyRoot();
            File.WriteAllText(BankFile("E2.pin"), "4711");
            XmlDocument certXml = new XmlDocument();
            XmlDocument resultXml = new XmlDocument();
            // The bank knows PIN 4711 for E2, so 1234 is refused.
            Assert.False(new EDIWS().InitiateCertificates(ref certXml, "E2", "1234", ref resultXml, Path.Combine(folder, "E2.xml")));
            Assert.Equal("<error>ReturnCode: 30 ReturnText: Invalid PIN for customer E2</error>", resultXml.OuterXml);
            // A refused enrollment writes no settings file.
            Assert.False(File.Exists(Path.Combine(folder, "E2.xml")));
        }

        [Fact]
        public void InitWithCurrentCertificatesKeepsThem()
        {
            XmlDocument certXml = Enroll("I1");
            string before = certXml.OuterXml;
            // Certificates that last 720 days are far outside the renewal window, so Init is
            // expected to leave the settings untouched.
            Assert.True(Init(ref certXml, "I1"));
            Assert.Equal(before, certXml.OuterXml);
        }

        [Fact]
        public void InitRenewsCustomerCertificatesThatExpireWithin90Days()
        {
            // Certificates that last 60 days fall inside the 90-day window, so Init must renew
            // them.
            XmlDocument certXml = Enroll("I2", 60);
            string oldSign = Serial(certXml, "custsign");
            Assert.True(Init(ref certXml, "I2"));
            Assert.NotEqual(oldSign, Serial(certXml, "custsign"));
            X509Certificate2 renewed = FromMy(Serial(certXml, "custsign"));
            Assert.Equal("CN=I2Sign", renewed.Subject);
            Assert.True(renewed.NotAfter > DateTime.Now.AddDays(90));
            // Only the customer's certificates were due, so no forced update is recorded.
            Assert.Null(certXml.SelectSingleNode("/settings/forcedupdate"));
        }

        [Fact]
        public void InitRenewsWhenTheBankCertificatesAreDueAndRecordsTheForcedUpdate()
        {
            XmlDocument certXml = Enroll("I3");
            string oldSign = Serial(certXml, "custsign");
            // The date is written with ToShortDateString in the current culture. Moving the bank's
            // update date 30 days ahead makes the bank set due even though the customer's
            // certificates last 720 days.
            certXml.SelectSingleNode("/settings/bankcertupdate").InnerText = DateTime.Now.AddDays(30).ToShortDateString();
            Assert.True(Init(ref certXml, "I3"));
            Assert.NotEqual(oldSign, Serial(certXml, "custsign"));
            // A renewal driven by the bank's update date records today's short date as the forced
            // update.
            Assert.Equal(DateTime.Now.ToShortDateString(), certXml.SelectSingleNode("/settings/forcedupdate").InnerText);
        }

        [Fact]
        public void InitRenewsWithTheBankCertificatesTheBankJustReturned()
        {
            XmlDocument certXml = Enroll("I5");
            string bankEncr = Serial(certXml, "bankencr");
            // The settings name an outdated bank encryption certificate (another one in the store)
            // when the bank set is due; the renewal must be encrypted to the one the bank returns.
            certXml.SelectSingleNode("/settings/bankencr").InnerText = Serial(certXml, "custencr");
            certXml.SelectSingleNode("/settings/bankcertupdate").InnerText = DateTime.Now.AddDays(30).ToShortDateString();
            Assert.True(Init(ref certXml, "I5"));
            // After the renewal, the settings name the bank encryption certificate the bank
            // returned again, not the outdated one.
            Assert.Equal(bankEncr, Serial(certXml, "bankencr"));
        }

        [Fact]
        public void RenewalSignedWithAnotherCertificateIsRefused()
        {
            XmlDocument certXml = Enroll("I4", 60);
            // The signing entry now names the customer's encryption certificate, so the renewal
            // request is signed with the wrong certificate.
            certXml.SelectSingleNode("/settings/custsign").InnerText = Serial(certXml, "custencr");
            Exception ex = Assert.Throws<Exception>(() => Init(ref certXml, "I4"));
            // The bank's refusal comes back as a plain Exception whose message starts with its
            // return code, 31.
            Assert.StartsWith("31 - ", ex.Message);
        }
    }
}
