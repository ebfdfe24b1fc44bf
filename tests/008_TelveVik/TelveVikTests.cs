/*
 * Tests the TelveVik jobs that sit beside SFTP. RSA key pairs are generated both as XmlDocument
 * and as MSXML DOMDocument30 results. The public key is mailed to an SMTP server started per test
 * on loopback, which stores each mail in a maildir under the test's own mailbox folder. The public
 * address is asked for through the proxy of the shared BankServers fixture. Errors come back as
 * documents whose text is a numeric code.
 */
namespace Tests.TelveVik
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using System.Xml;
    using MSXML2;
    using Xunit;

    /// <summary>
    /// The jobs beside SFTP: SSH keys, the key by mail (to Debian's aiosmtpd on 127.0.0.1, which stores each
    /// mail in a maildir), and the public address (through the stand-in servers).
    /// </summary>
    [Collection("BankServers")]
    public class TelveVikTests : IDisposable
    {
        private readonly global::TelveVik.TelveVik vik = new global::TelveVik.TelveVik();
        private readonly string mailbox = Path.Combine(Path.GetTempPath(), "telvevik-mail-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Stays null unless a test calls StartSmtp, which is why Dispose checks it before killing
        /// the process.
        /// </summary>
        private Process smtp;
        private int smtpPort;

        public TelveVikTests(BankServersFixture servers)
        {
        }

        public void Dispose()
        {
            if (smtp != null)
            {
                smtp.Kill();
                smtp.WaitForExit();
            }
            if (Directory.Exists(mailbox))
                Directory.Delete(mailbox, true);
        }

        private void StartSmtp()
        {
            // Binding port 0 lets the system pick a free port. The listener is stopped right away
            // so the SMTP server can bind that port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            smtpPort = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // The Mailbox handler writes each received mail as a file into the maildir at mailbox.
            smtp = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-m aiosmtpd -n -l 127.0.0.1:" + smtpPort + " -c aiosmtpd.handlers.Mailbox \"" + mailbox + "\"") { UseShellExecute = false });
            // Polls until the server accepts a connection. The exception filter lets the
            // SocketException escape at the 51st failed attempt, after about 5 seconds of 100 ms
            // sleeps.
            for (int tries = 0; ; tries++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", smtpPort))
                        return;
                }
                catch (SocketException) when (tries < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// The one stored mail, with its base64 parts joined on one line.
        /// </summary>
        private string StoredMail()
        {
            // New mail lands in the maildir's new folder. Single throws unless exactly one mail
            // arrived. CRLF becomes LF so Base64Lines output can be matched.
            return File.ReadAllText(Directory.GetFiles(Path.Combine(mailbox, "new")).Single()).Replace("\r\n", "\n");
        }

        private static string Base64Lines(string text)
        {
            // Wraps the base64 text at 76 characters, the MIME line length. For example, 100
            // characters give (100+75)/76 = 2 lines, of 76 and 24 characters.
            return string.Join("\n", Enumerable.Range(0, (text.Length + 75) / 76).Select(i => text.Substring(i * 76, Math.Min(76, text.Length - i * 76))));
        }

        [Fact]
        public void CreateRSAKey_NETGivesAnEncryptedPrivateKeyAndAnRfc4716PublicKey()
        {
            XmlDocument key = vik.CreateRSAKey_NET("key-secret");
            Assert.Contains("Proc-Type: 4,ENCRYPTED", key.SelectSingleNode("/success/key/privatekey").InnerText);
            Assert.StartsWith("---- BEGIN SSH2 PUBLIC KEY ----", key.SelectSingleNode("/success/key/publickey").InnerText);
            // An empty password is refused with error code 20 instead of a key.
            Assert.Equal("20", vik.CreateRSAKey_NET("").DocumentElement.InnerText);
        }

        [Fact]
        public void CreateRSAKeyGivesTheKeyPairAsADocument()
        {
            XmlDocument key = new XmlDocument();
            // The COM document's xml string is loaded into an XmlDocument so XPath can be used on
            // it.
            key.LoadXml(vik.CreateRSAKey("key-secret").xml);
            Assert.Contains("Proc-Type: 4,ENCRYPTED", key.SelectSingleNode("/success/key/privatekey").InnerText);
            Assert.StartsWith("---- BEGIN SSH2 PUBLIC KEY ----", key.SelectSingleNode("/success/key/publickey").InnerText);
            Assert.Contains("<error>20</error>", vik.CreateRSAKey("").xml);
        }

        [Fact]
        public void SendMail_NETMailsThePublicKeyAsAttachment()
        {
            StartSmtp();
            XmlDocument key = new XmlDocument();
            key.LoadXml("<key><publickey>---- BEGIN SSH2 PUBLIC KEY ----\r\nAAAA\r\n---- END SSH2 PUBLIC KEY ----</publickey></key>");
            XmlDocument result = vik.SendMail_NET(key, "bank@bank.example", "erp@erp.example", "Our key", "<p>The key</p>", "127.0.0.1", smtpPort, false, false);
            Assert.Equal("success", result.DocumentElement.Name);
            string mail = StoredMail();
            Assert.Contains("Subject: Our key", mail);
            Assert.Contains("filename=public_openssh_RSA", mail);
            // The attachment must hold the public key's text, encoded as UTF-8 and base64, and
            // wrapped at 76 characters.
            Assert.Contains(Base64Lines(Convert.ToBase64String(Encoding.UTF8.GetBytes(key.DocumentElement.InnerText))), mail);
            // A document without a public key gives error code 23.
            Assert.Equal("23", vik.SendMail_NET(new XmlDocument(), "bank@bank.example", "erp@erp.example", "s", "b", "127.0.0.1", smtpPort, false, false).DocumentElement.InnerText);
        }

        [Fact]
        public void SendMailMailsThePublicKeyOfAKeyDocument()
        {
            StartSmtp();
            DOMDocument30 key = vik.CreateRSAKey("key-secret");
            // The text property gives the public key without markup, which is what the mail should
            // carry.
            string publicKey = key.getElementsByTagName("publickey")[0].text;
            Assert.Contains("<success", vik.SendMail(key, "bank@bank.example", "erp@erp.example", "Our key", "<p>The key</p>", "127.0.0.1", smtpPort, false, false).xml);
            Assert.Contains(Base64Lines(Convert.ToBase64String(Encoding.UTF8.GetBytes(publicKey))), StoredMail());
        }

        [Fact]
        public void GetPublicIPAsksTheAddressService()
        {
            Assert.Equal("127.0.0.1", vik.GetPublicIP());
        }
    }
}
