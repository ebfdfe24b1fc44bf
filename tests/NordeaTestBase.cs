namespace Tests
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Reflection;
    using System.Security.Cryptography.X509Certificates;
    using System.Xml;
    using MSXML2;
    using Org.BouncyCastle.Asn1.X509;

    /// <summary>
    /// What the 006 and 007 tests share: a customer of the Nordea stand-in, its folder at the bank,
    /// certificates from the bank's CA, and the documents the jobs take and give.
    /// </summary>
    public abstract class NordeaTestBase
    {
        protected const string Code = "1234567890123456";
        protected const string Payment = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Document xmlns=\"urn:iso:std:iso:20022:tech:xsd:pain.001.001.03\"><MsgId>PAY-1</MsgId></Document>";
        protected const string Statement = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Document xmlns=\"urn:iso:std:iso:20022:tech:xsd:camt.053.001.02\"><Id>STMT-1</Id></Document>";

        protected readonly BankServersFixture fixture;
        protected readonly string customer = Guid.NewGuid().ToString("N").Substring(0, 8);

        protected NordeaTestBase(BankServersFixture fixture)
        {
            this.fixture = fixture;
        }

        protected string Bank(params string[] names)
        {
            string path = Path.Combine(fixture.Server.DataFolder, "nordea", customer);
            foreach (string name in names)
                path = Path.Combine(path, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        /// <summary>
        /// A certificate the bank's CA issued to the customer, valid for the given days; the bank keeps its serial
        /// number with the customer's.
        /// </summary>
        protected X509Certificate2 Certificate(int days)
        {
            var key = fixture.Server.Ca.NewKey(1024);
            X509Certificate2 certificate = fixture.Server.Ca.WithKey(fixture.Server.Ca.Issue(new X509Name("CN=Test Holder, C=DK, SERIALNUMBER=" + customer), key.Public, DateTime.UtcNow.AddDays(days), false, null, KeyUsage.DigitalSignature), key.Private);
            File.AppendAllText(Bank("certificates"), certificate.SerialNumber + Environment.NewLine);
            return certificate;
        }

        /// <summary>
        /// Runs the job while the stand-in at the host signs its answers with a self-signed bank certificate,
        /// which no trusted CA issued; the stand-in's own bank certificate comes back after.
        /// </summary>
        protected void WithSelfSignedBank(string host, Action job)
        {
            object handler = ((IDictionary)typeof(BankServers.Server).GetField("handlers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fixture.Server))[host];
            FieldInfo bankCertificate = handler.GetType().GetField("bankCertificate", BindingFlags.NonPublic | BindingFlags.Instance);
            object bank = bankCertificate.GetValue(handler);
            var key = fixture.Server.Ca.NewKey(2048);
            X509Name name = new X509Name("CN=Bank, C=FI");
            bankCertificate.SetValue(handler, fixture.Server.Ca.WithKey(fixture.Server.Ca.Issue(name, key.Public, DateTime.UtcNow.AddYears(2), false, null, KeyUsage.DigitalSignature, name, key.Private), key.Private));
            try
            {
                job();
            }
            finally
            {
                bankCertificate.SetValue(handler, bank);
            }
        }

        protected static DOMDocument30 Com(XmlDocument document)
        {
            DOMDocument30 com = new DOMDocument30();
            com.loadXML(document.OuterXml);
            return com;
        }

        protected static XmlDocument Net(DOMDocument30 document)
        {
            XmlDocument net = new XmlDocument();
            net.LoadXml(document.xml);
            return net;
        }

        protected static XmlDocument Xml(string text)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(text);
            return document;
        }

        protected static string Text(XmlDocument document, string name)
        {
            return document.GetElementsByTagName(name)[0]?.InnerText;
        }
    }
}
