/*
 * Runs each job of DalrodexSFTPCommunication against a local sshd shared by the whole class, then
 * looks straight into the account's chroot folders to check what was written, and reads what came
 * back. xUnit builds a new class instance for each test, so the constructor empties the server's
 * "in" and "out" folders and makes a fresh local temp folder, which Dispose deletes again. Every
 * job that reaches the server runs inside a using block of SFtp.OpenForTest, and the one test
 * without it expects error 4 from each job. PGP cases load one key XML; the PutSigned and Verifies
 * helpers sign and check files with PGPSigningHelper and PGPKeyHelper using that same key set. A
 * second class checks GetPublicIP under the BankServers collection.
 */
namespace Tests.DalrodexCommunicationSFTP
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using Chilkat;
    using global::Dalrodex.Communication.SFTP;
    using global::Dalrodex.Communication.SFTP.Helpers;
    using Ionic.Zip;
    using Org.BouncyCastle.Bcpg.OpenPgp;
    using Xunit;

    /// <summary>
    /// Each SFTP job against sshd with the chrooted test account. The Chilkat stand-in's licence check refuses
    /// every code; each test opens it in its own call (SFtp.OpenForTest) for the job it runs.
    /// </summary>
    public class DalrodexSFTPCommunicationTests : IClassFixture<SshdServer>, IDisposable
    {
        /// <summary>
        /// Shared fixture; its Port and Folder paths are read by every helper below.
        /// </summary>
        private readonly SshdServer server;
        /// <summary>
        /// The GUID keeps each instance's folder apart, and the trailing "/" lets tests build paths
        /// by plain concatenation, such as local + "pay.txt".
        /// </summary>
        private readonly string local = Path.Combine(Path.GetTempPath(), "sftp003-" + Guid.NewGuid().ToString("N")) + "/";
        /// <summary>
        /// Filled once in the constructor and handed to PgpSftp, PutSigned and Verifies, so the
        /// signing side and the checking side use the same key pair.
        /// </summary>
        private readonly XmlDocument keys = new XmlDocument();

        public DalrodexSFTPCommunicationTests(SshdServer server)
        {
            this.server = server;
            // The server folders outlive each test because the fixture is shared, so they are
            // emptied here; the Single() on "in" and the Empty() on "out" further down depend on
            // this.
            foreach (string folder in new[] { "in", "out" })
                foreach (string file in Directory.GetFiles(server.Folder(folder)))
                    File.Delete(file);
            Directory.CreateDirectory(local);
            // Read relative to the test output folder, so the data file must be copied there with
            // the build.
            keys.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "003_DalrodexCommunicationSFTP", "dalravik-test-keys.xml"));
        }

        public void Dispose()
        {
            // Recursive delete, because downloads and unzipped files are left in the folder.
            Directory.Delete(local, true);
        }

        /// <summary>
        /// Plain connection to the fixture on loopback; tests pass suppress as true where they
        /// expect downloaded files removed from the server, or a file that fails verification kept
        /// there.
        /// </summary>
        private DalrodexSFTPCommunication Sftp(bool suppress = false)
        {
            return new DalrodexSFTPCommunication(server.Port, "127.0.0.1", SshdServer.User, SshdServer.Password, suppress);
        }

        private DalrodexSFTPCommunication PgpSftp(bool suppress = false)
        {
            // Same connection plus the key XML, which makes uploads come out signed and downloads
            // come back verified, as the PGP tests assert.
            return new DalrodexSFTPCommunication(server.Port, "127.0.0.1", SshdServer.User, SshdServer.Password, suppress, keys);
        }

        private string Remote(string folder, string name)
        {
            // Local path of a file inside the chroot, so tests can seed and read server files
            // without going through SFTP.
            return Path.Combine(server.Folder(folder), name);
        }

        /// <summary>
        /// A file on the server, signed (and compressed) with the counterparty's test key, as they send them.
        /// </summary>
        private void PutSigned(string name, string text)
        {
            PutSigned(name, text, keys);
        }

        private void PutSigned(string name, string text, XmlDocument signingKeys, bool compress = true)
        {
            MemoryStream signed = new MemoryStream();
            // The private key and its passphrase both come from signingKeys, so passing a
            // different pair produces a file that does not verify against keys.
            new PGPSigningHelper().SignFile(text, new PGPKeyHelper().GetPrivateKey(signingKeys), signed, new PGPKeyHelper().GetPassword(signingKeys).ToCharArray(), true, compress);
            // Written into "out", the folder the download jobs read from.
            File.WriteAllBytes(Remote("out", name), signed.ToArray());
        }

        private bool Verifies(string remotePath)
        {
            using (FileStream signed = File.OpenRead(remotePath))
                return new PGPSigningHelper().VerifyFile(signed, new PGPKeyHelper().GetPublicKey(keys));
        }

        private static void Success(XmlDocument result)
        {
            // Results are told apart by the root element's name; failures come back as an <error>
            // element holding a number, as the refusal tests below show.
            Assert.Equal("success", result.DocumentElement.Name);
        }

        [Fact]
        public void UploadFileToSFTPPutsTheFileInTheFolder()
        {
            File.WriteAllText(local + "pay.txt", "PAYMENT;100");
            using (SFtp.OpenForTest())
                Success(Sftp().UploadFileToSFTP_NET(local + "pay.txt", "in"));
            Assert.Equal("PAYMENT;100", File.ReadAllText(Remote("in", "pay.txt")));
        }

        [Fact]
        public void UploadMultipleFilesToSFTPPutsEveryFileOfTheFolder()
        {
            File.WriteAllText(local + "a.txt", "A");
            File.WriteAllText(local + "b.txt", "B");
            using (SFtp.OpenForTest())
                Success(Sftp().UploadMultipleFilesToSFTP_NET(local, "in"));
            Assert.Equal("A", File.ReadAllText(Remote("in", "a.txt")));
            Assert.Equal("B", File.ReadAllText(Remote("in", "b.txt")));
        }

        [Fact]
        public void UploadFileToSFTPXMLWritesTheDocumentInTheEncoding()
        {
            XmlDocument doc = new XmlDocument();
            // "Ø" is one byte in ISO-8859-1 but two in UTF-8, so the exact byte comparison below
            // only passes if the requested encoding was used.
            doc.LoadXml("<payment>Østergade</payment>");
            using (SFtp.OpenForTest())
                Success(Sftp().UploadFileToSFTPXML_NET(doc, "in", "pay.xml", "iso-8859-1"));
            Assert.Equal(Encoding.GetEncoding("iso-8859-1").GetBytes(doc.OuterXml), File.ReadAllBytes(Remote("in", "pay.xml")));
        }

        [Fact]
        public void UploadFileToSFTPXMLWithPGPWritesASignedMessage()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<payment>Blåbærsyltetøy</payment>");
            using (SFtp.OpenForTest())
                Success(PgpSftp().UploadFileToSFTPXML_NET(doc, "in"));
            // The job picks the remote name itself, so the test takes the only file in the cleared
            // folder and checks just its extension.
            string uploaded = Directory.GetFiles(server.Folder("in")).Single();
            Assert.EndsWith(".pgp", uploaded);
            Assert.True(Verifies(uploaded));
        }

        [Fact]
        public void UploadFilesToSFTPXMLWritesEachBase64File()
        {
            XmlDocument doc = new XmlDocument();
            // Each file element's id attribute gives the remote name and its text gives the
            // content in base64; "first" and "second" should arrive decoded.
            doc.LoadXml("<files><file id=\"a.txt\">" + Convert.ToBase64String(Encoding.UTF8.GetBytes("first")) + "</file><file id=\"b.txt\">" + Convert.ToBase64String(Encoding.UTF8.GetBytes("second")) + "</file></files>");
            using (SFtp.OpenForTest())
                Success(Sftp().UploadFilesToSFTPXML_NET(doc, "in"));
            Assert.Equal("first", File.ReadAllText(Remote("in", "a.txt")));
            Assert.Equal("second", File.ReadAllText(Remote("in", "b.txt")));
        }

        [Fact]
        public void UploadFilesToSFTPXMLWithPGPSignsWithTheKeysPassphrase()
        {
            XmlDocument doc = new XmlDocument();
            // The name already ends in .pgp; with the key XML the content is expected to be signed
            // using the passphrase held in keys.
            doc.LoadXml("<files><file id=\"a.pgp\">" + Convert.ToBase64String(Encoding.UTF8.GetBytes("<payment/>")) + "</file></files>");
            using (SFtp.OpenForTest())
                Success(PgpSftp().UploadFilesToSFTPXML_NET(doc, "in"));
            Assert.True(Verifies(Remote("in", "a.pgp")));
        }

        [Fact]
        public void GetFileListFromSFTPListsTheFolder()
        {
            File.WriteAllText(Remote("out", "a.xml"), "<a/>");
            File.WriteAllText(Remote("out", "b.xml"), "<b/>");
            XmlDocument list;
            using (SFtp.OpenForTest())
                list = Sftp().GetFileListFromSFTP_NET("out");
            // Sorted before comparing because the order of the listing is not asserted.
            Assert.Equal(new[] { "a.xml", "b.xml" }, list.SelectNodes("/files/file").Cast<XmlNode>().Select(n => n.InnerText).OrderBy(n => n));
        }

        [Fact]
        public void GetAllFilesFromSFTPDownloadsAndRemovesWhenSuppressed()
        {
            File.WriteAllText(Remote("out", "a.xml"), "<a/>");
            File.WriteAllText(Remote("out", "b.xml"), "<b/>");
            using (SFtp.OpenForTest())
                Success(Sftp(true).GetAllFilesFromSFTP_NET(local, "out"));
            Assert.Equal("<a/>", File.ReadAllText(local + "a.xml"));
            Assert.Equal("<b/>", File.ReadAllText(local + "b.xml"));
            // With suppress true, the folder ends up empty after both downloads.
            Assert.Empty(Directory.GetFiles(server.Folder("out")));
        }

        [Fact]
        public void GetFilesFromSFTPWithFilterTakesTheMatchesAndUnzipsThem()
        {
            using (ZipFile zip = new ZipFile())
            {
                zip.AddEntry("pay.xml", "<pay/>");
                // An archive with a single entry; march_inv.xml next to it shares the prefix but
                // does not match "*_inv.zip".
                zip.Save(Remote("out", "march_inv.zip"));
            }
            File.WriteAllText(Remote("out", "march_inv.xml"), "<other/>");
            using (SFtp.OpenForTest())
                Success(Sftp().GetFilesFromSFTPWithFilter_NET(local, "*_inv.zip", "out", true));
            // With unzip true, only the extracted entry is left locally, not the archive itself.
            Assert.Equal(new[] { local + "pay.xml" }, Directory.GetFiles(local));
            Assert.Equal("<pay/>", File.ReadAllText(local + "pay.xml"));

            // A wildcard at both ends takes the names that hold the text anywhere.
            using (SFtp.OpenForTest())
                Success(Sftp().GetFilesFromSFTPWithFilter_NET(local, "*_inv*", "out", false));
            // The second call runs with unzip false, so both matching files come down as they are,
            // and pay.xml is still there from the first call: three files in all.
            Assert.Equal(new[] { local + "march_inv.xml", local + "march_inv.zip", local + "pay.xml" }, Directory.GetFiles(local).OrderBy(f => f));
        }

        [Fact]
        public void GetSpecificFileFromSFTPDownloadsTheFile()
        {
            File.WriteAllText(Remote("out", "a.xml"), "<a/>");
            File.WriteAllText(Remote("out", "b.xml"), "<b/>");
            using (SFtp.OpenForTest())
                Success(Sftp().GetSpecificFileFromSFTP_NET("b.xml", local, "out"));
            // Only the named file comes down, even though a second file sits in the folder.
            Assert.Equal(new[] { local + "b.xml" }, Directory.GetFiles(local));
        }

        [Fact]
        public void GetFilesWithFilterFromSFTPXMLGivesTheVerifiedContent()
        {
            PutSigned("statement.pgp", "<statement>1</statement>");
            // An unsigned .xml next to the signed file, which the "*.pgp" filter must leave out.
            File.WriteAllText(Remote("out", "statement.xml"), "<statement>2</statement>");
            XmlDocument files;
            using (SFtp.OpenForTest())
                files = PgpSftp().GetFilesWithFilterFromSFTPXML_NET("*.pgp", "out");
            XmlNode file = files.SelectSingleNode("/files/file");
            Assert.Equal("statement.pgp", file.Attributes["filename"].Value);
            // The file element carries the verified payload in base64, not the signed bytes.
            Assert.Equal("<statement>1</statement>", Encoding.UTF8.GetString(Convert.FromBase64String(file.InnerText)));
            Assert.Single(files.SelectNodes("/files/file"));
        }

        [Fact]
        public void GetFilesWithFilterFromSFTPXMLKeepsAFileThatFailsVerificationWhenSuppressed()
        {
            // Signed with a freshly made pair instead of keys, so verification against keys fails;
            // CreatePGPKeyPair needs no server, so it runs outside OpenForTest.
            PutSigned("statement.pgp", "<statement>1</statement>", Sftp().CreatePGPKeyPair("Other <other@example.com>", "other"));
            using (SFtp.OpenForTest())
                PgpSftp(true).GetFilesWithFilterFromSFTPXML_NET("*.pgp", "out");
            // With suppress true, the file that failed verification is still on the server.
            Assert.True(File.Exists(Remote("out", "statement.pgp")));
        }

        [Fact]
        public void GetAllFilesFromSFTPXMLGivesEveryFile()
        {
            File.WriteAllText(Remote("out", "a.xml"), "<a/>");
            File.WriteAllText(Remote("out", "b.xml"), "<b/>");
            XmlDocument files;
            using (SFtp.OpenForTest())
                files = Sftp().GetAllFilesFromSFTPXML_NET("out");
            // Decoded and sorted, because only the set of contents is asserted.
            Assert.Equal(new[] { "<a/>", "<b/>" }, files.SelectNodes("/files/file").Cast<XmlNode>().Select(n => Encoding.UTF8.GetString(Convert.FromBase64String(n.InnerText))).OrderBy(n => n));
        }

        [Fact]
        public void GetSpecificFileFromSFTPXMLGivesTheVerifiedDocument()
        {
            PutSigned("statement.pgp", "<statement>1</statement>");
            XmlDocument doc;
            using (SFtp.OpenForTest())
                doc = PgpSftp().GetSpecificFileFromSFTPXML_NET("statement.pgp", "out");
            // The verified payload comes back as an XmlDocument whose XML text equals the signed
            // text.
            Assert.Equal("<statement>1</statement>", doc.OuterXml);

            // An uncompressed signed message verifies the same way.
            PutSigned("plain.pgp", "<statement>2</statement>", keys, false);
            using (SFtp.OpenForTest())
                doc = PgpSftp().GetSpecificFileFromSFTPXML_NET("plain.pgp", "out");
            Assert.Equal("<statement>2</statement>", doc.OuterXml);
        }

        [Fact]
        public void TestConnectionReadsTheFolder()
        {
            using (SFtp.OpenForTest())
            {
                // A readable folder answers with this text; a missing one gives "17" as the root's
                // text.
                Assert.Equal("Connection OK", Sftp().TestConnection("out").DocumentElement.InnerText);
                Assert.Equal("17", Sftp().TestConnection("missing").DocumentElement.InnerText);
            }
        }

        [Fact]
        public void AWrongPasswordIsRefused()
        {
            using (SFtp.OpenForTest())
                Assert.Equal("<error>8</error>", new DalrodexSFTPCommunication(server.Port, "127.0.0.1", SshdServer.User, "wrong", false).GetFileListFromSFTP_NET("out").DocumentElement.OuterXml);
        }

        [Fact]
        public void TheRestrictedHostIsRefused()
        {
            using (SFtp.OpenForTest())
                Assert.Equal("<error>25</error>", new DalrodexSFTPCommunication(server.Port, "restricted-host.example", SshdServer.User, SshdServer.Password, false).GetFileListFromSFTP_NET("out").DocumentElement.OuterXml);
        }

        [Fact]
        public void TheRefusedLicenceEndsEveryJobInError4()
        {
            // No OpenForTest scope here, so both the listing and TestConnection are expected to
            // end in error 4.
            Assert.Equal("<error>4</error>", Sftp().GetFileListFromSFTP_NET("out").DocumentElement.OuterXml);
            Assert.Equal("<error>4</error>", Sftp().TestConnection("out").DocumentElement.OuterXml);
        }

        [Fact]
        public void CreatePGPKeyPairMakesKeysThatSignAndVerify()
        {
            XmlDocument pair = Sftp().CreatePGPKeyPair("ERP <erp@example.com>", "secret");
            Assert.Equal("secret", new PGPKeyHelper().GetPassword(pair));
            // The fingerprint element must equal the key's fingerprint as uppercase hex with
            // BitConverter's dashes removed.
            Assert.Equal(BitConverter.ToString(new PgpPublicKeyRing(PgpUtilities.GetDecoderStream(new PGPKeyHelper().GetPublicKey(pair))).GetPublicKey().GetFingerprint()).Replace("-", ""), pair.SelectSingleNode("/keys/fingerprint").InnerText);
            MemoryStream signed = new MemoryStream();
            new PGPSigningHelper().SignFile("<pay/>", new PGPKeyHelper().GetPrivateKey(pair), signed, "secret".ToCharArray(), false, false);
            // Rewound, because SignFile leaves the stream positioned at its end.
            signed.Position = 0;
            Assert.True(new PGPSigningHelper().VerifyFile(signed, new PGPKeyHelper().GetPublicKey(pair)));
        }

        [Fact]
        public void CreatePGPKeyPairCertifiesTheUserIdWithValidSignatures()
        {
            XmlDocument pair = Sftp().CreatePGPKeyPair("ERP <erp@example.com>", "secret");
            PgpPublicKey key = new PgpPublicKeyRing(PgpUtilities.GetDecoderStream(new PGPKeyHelper().GetPublicKey(pair))).GetPublicKey();
            foreach (PgpSignature certification in key.GetSignaturesForId("ERP <erp@example.com>"))
            {
                // Each certification on the user ID is checked against the key itself, so the new
                // key must have certified its own ID.
                certification.InitVerify(key);
                Assert.True(certification.VerifyCertification("ERP <erp@example.com>", key));
            }
        }

        [Fact]
        public void GetVersionGivesTheAssemblyVersion()
        {
            Assert.Equal(typeof(DalrodexSFTPCommunication).Assembly.GetName().Version.ToString(), Sftp().GetVersion().DocumentElement.InnerText);
        }
    }

    /// <summary>
    /// GetPublicIP through the stand-in servers' proxy, where icanhazip.com answers the caller's address.
    /// </summary>
    [Collection("BankServers")]
    public class PublicIpTests
    {
        /// <summary>
        /// The fixture parameter is unused; the collection attribute alone keeps the servers
        /// running for these tests.
        /// </summary>
        public PublicIpTests(BankServersFixture servers)
        {
        }

        [Fact]
        public void GetPublicIPGivesTheCallersAddress()
        {
            // The answer is expected to be the loopback address, because the request goes through
            // the fixture's proxy.
            Assert.Equal("127.0.0.1", new DalrodexSFTPCommunication(22, "127.0.0.1", "user", "password", false).GetPublicIP());
        }
    }
}
