/*
 * Runs each SFTP job of the TelveVik class, in its XmlDocument and its COM DOMDocument30 form,
 * against the sshd fixture from the DalrodexCommunicationSFTP tests. That server is started once
 * per class on the port App.config gives as TelveVik.SftpPort. One RSA key, made lazily by
 * CreateRSAKey_NET with Passphrase, serves every test. Per test, the constructor installs that
 * key's public half as the server's authorized key, empties the in and out folders and puts three
 * files in out. Jobs then read from out and upload to in, with a fresh local temporary folder per
 * test. Open wraps each call in SFtp.OpenForTest; without it the jobs return error 4.
 */
namespace Tests.TelveVik
{
    using System;
    using System.Configuration;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using Chilkat;
    using MSXML2;
    using Tests.DalrodexCommunicationSFTP;
    using Xunit;

    /// <summary>
    /// 003's sshd, on the port the tests' App.config gives 008 (TelveVik.SftpPort).
    /// </summary>
    public class TelveVikSshdServer : SshdServer
    {
        /// <summary>
        /// int.Parse throws if the setting is missing or not a number, so the fixture fails before
        /// any test runs.
        /// </summary>
        public TelveVikSshdServer()
            : base(int.Parse(ConfigurationManager.AppSettings["TelveVik.SftpPort"]))
        {
        }
    }

    /// <summary>
    /// Each SFTP job, _NET and COM form, against 003's sshd on the port the tests' App.config points 008 at,
    /// with a key made by CreateRSAKey_NET. Only the test's own call opens the Chilkat stand-in's licence check.
    /// </summary>
    public class TelveVikSftpTests : IClassFixture<TelveVikSshdServer>, IDisposable
    {
        /// <summary>
        /// Used both to create the key and to open it in the jobs; the wrong-passphrase test passes
        /// another value to get error 7.
        /// </summary>
        private const string Passphrase = "Blåbær";
        private const string User = SshdServer.User;
        /// <summary>
        /// Static and lazy, so the key is created once for the whole class on first use. The _NET
        /// jobs all receive this same XmlDocument, while the COM jobs get a fresh parse from
        /// ComKey.
        /// </summary>
        private static readonly Lazy<XmlDocument> Key = new Lazy<XmlDocument>(() => new global::TelveVik.TelveVik().CreateRSAKey_NET(Passphrase));

        private readonly TelveVikSshdServer sshd;
        private readonly global::TelveVik.TelveVik vik = new global::TelveVik.TelveVik();
        /// <summary>
        /// Ends with a slash, because the tests build file paths by concatenating onto it and pass
        /// the folder itself to the jobs.
        /// </summary>
        private readonly string local = Path.Combine(Path.GetTempPath(), "telvevik-" + Guid.NewGuid().ToString("N")) + "/";

        public TelveVikSftpTests(TelveVikSshdServer sshd)
        {
            this.sshd = sshd;
            Directory.CreateDirectory(local);
            // The in and out folders belong to the fixture shared by all tests, so files left by
            // an earlier test are removed first.
            foreach (string sub in new[] { "in", "out" })
                foreach (string file in Directory.GetFiles(sshd.Folder(sub)))
                    File.Delete(file);
            // The key's RFC 4716 public key, as OpenSSH's authorized_keys takes it.
            File.WriteAllText(local + "key.pub", Key.Value.GetElementsByTagName("publickey")[0].InnerText);
            // ssh-keygen -i -m RFC4716 prints the key in OpenSSH's one-line form. Writing that
            // output replaces authorized_keys, so this key is the only one the server accepts.
            using (Process convert = Process.Start(new ProcessStartInfo("ssh-keygen", "-i -m RFC4716 -f " + local + "key.pub") { UseShellExecute = false, RedirectStandardOutput = true }))
                File.WriteAllText(Path.Combine(sshd.Base, "etc", "authorized_keys"), convert.StandardOutput.ReadToEnd());
            // Removed so the local folder starts empty, since SavedFiles lists it and the
            // upload-folder tests send all of it.
            File.Delete(local + "key.pub");
            File.WriteAllText(Remote("out", "a.xml"), "<invoice id=\"1\"><amount>10</amount></invoice>");
            File.WriteAllText(Remote("out", "b.xml"), "<invoice id=\"2\"><amount>20</amount></invoice>");
            // No extension, so the tests can check that listing and downloading do not depend on
            // one.
            File.WriteAllText(Remote("out", "README"), "no extension");
        }

        public void Dispose()
        {
            Directory.Delete(local, true);
        }

        /// <summary>
        /// Parses the shared key's text anew each time, so no two COM jobs share a DOM with each
        /// other or with the _NET tests.
        /// </summary>
        private static DOMDocument30 ComKey()
        {
            DOMDocument30 key = new DOMDocument30();
            key.loadXML(Key.Value.OuterXml);
            return key;
        }

        private string Remote(string sub, string name)
        {
            return Path.Combine(sshd.Folder(sub), name);
        }

        /// <summary>
        /// The using scope ends once job returns, so the licence check stays open only for that
        /// call.
        /// </summary>
        private static T Open<T>(Func<T> job)
        {
            using (SFtp.OpenForTest())
                return job();
        }

        private static void Succeeds(XmlDocument result)
        {
            // A failing _NET job gives a document whose root text is the error number, for example
            // "4" or "7", so a root named success marks success.
            Assert.Equal("success", result.DocumentElement.Name);
        }

        private static void Succeeds(DOMDocument30 result)
        {
            // Checked on the text, so a success element with attributes also passes.
            Assert.Contains("<success", result.xml);
        }

        private string[] SavedFiles()
        {
            // Ordinal order puts README before a.xml, since upper-case letters sort before
            // lower-case, for example "README", "a.xml", "b.xml".
            return Directory.GetFiles(local).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void TheLicenceCheckRefusesTheCodesUnlockCode()
        {
            // No Open around these calls, so both forms fail the licence check with 4.
            Assert.Equal("4", vik.GetFileListFromSFTP_NET(Key.Value, User, Passphrase).DocumentElement.InnerText);
            Assert.Contains("<error>4</error>", vik.GetFileListFromSFTP(ComKey(), User, Passphrase).xml);
        }

        [Fact]
        public void AWrongKeyPassphraseGivesError7()
        {
            Assert.Equal("7", Open(() => vik.GetFileListFromSFTP_NET(Key.Value, User, "wrong")).DocumentElement.InnerText);
            Assert.Contains("<error>7</error>", Open(() => vik.GetFileListFromSFTP(ComKey(), User, "wrong")).xml);
        }

        [Fact]
        public void UploadMultipleFilesToSFTP_NETUploadsTheFolder()
        {
            File.WriteAllText(local + "pay1.txt", "one");
            // pay2 has no extension, so uploading a folder is checked to take such files too.
            File.WriteAllText(local + "pay2", "two");
            Succeeds(Open(() => vik.UploadMultipleFilesToSFTP_NET(Key.Value, User, Passphrase, local)));
            Assert.Equal("one", File.ReadAllText(Remote("in", "pay1.txt")));
            Assert.Equal("two", File.ReadAllText(Remote("in", "pay2")));
        }

        [Fact]
        public void UploadMultipleFilesToSFTPUploadsTheFolder()
        {
            File.WriteAllText(local + "pay1.txt", "one");
            File.WriteAllText(local + "pay2", "two");
            Succeeds(Open(() => vik.UploadMultipleFilesToSFTP(ComKey(), User, Passphrase, local)));
            Assert.Equal("one", File.ReadAllText(Remote("in", "pay1.txt")));
            Assert.Equal("two", File.ReadAllText(Remote("in", "pay2")));
        }

        [Fact]
        public void UploadFileToSFTP_NETUploadsTheFile()
        {
            File.WriteAllText(local + "pay.txt", "payment");
            Succeeds(Open(() => vik.UploadFileToSFTP_NET(Key.Value, User, Passphrase, local + "pay.txt")));
            Assert.Equal("payment", File.ReadAllText(Remote("in", "pay.txt")));
        }

        [Fact]
        public void UploadFileToSFTPUploadsTheFile()
        {
            File.WriteAllText(local + "pay.txt", "payment");
            Succeeds(Open(() => vik.UploadFileToSFTP(ComKey(), User, Passphrase, local + "pay.txt")));
            Assert.Equal("payment", File.ReadAllText(Remote("in", "pay.txt")));
        }

        [Fact]
        public void UploadFileToSFTPXML_NETWritesTheDocumentInTheEncoding()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<payment>Åse</payment>");
            Succeeds(Open(() => vik.UploadFileToSFTPXML_NET(Key.Value, User, Passphrase, doc, "pay.xml", "ISO-8859-1")));
            // The text reads back equal only when decoded as ISO-8859-1, and with no XML
            // declaration before the element.
            Assert.Equal("<payment>Åse</payment>", File.ReadAllText(Remote("in", "pay.xml"), Encoding.GetEncoding("iso-8859-1")));
        }

        [Fact]
        public void UploadFileToSFTPXMLWritesTheDocumentUnderANewName()
        {
            DOMDocument30 doc = new DOMDocument30();
            doc.loadXML("<payment>1</payment>");
            // Given no file name, the COM form picks one ending in .xml; Single also checks it is
            // the only file in the folder.
            Succeeds(Open(() => vik.UploadFileToSFTPXML(ComKey(), User, Passphrase, doc)));
            string uploaded = Directory.GetFiles(sshd.Folder("in")).Single();
            Assert.EndsWith(".xml", uploaded);
            Assert.Equal("<payment>1</payment>", File.ReadAllText(uploaded));
        }

        [Fact]
        public void GetFileListFromSFTP_NETListsOut()
        {
            XmlDocument list = Open(() => vik.GetFileListFromSFTP_NET(Key.Value, User, Passphrase));
            // Sorted here because the job's own listing order is not assumed; README and both xml
            // files come from out.
            Assert.Equal(new[] { "README", "a.xml", "b.xml" }, list.SelectNodes("/files/file").Cast<XmlNode>().Select(n => n.InnerText).OrderBy(n => n, StringComparer.Ordinal));
        }

        [Fact]
        public void GetFileListFromSFTPListsOut()
        {
            string list = Open(() => vik.GetFileListFromSFTP(ComKey(), User, Passphrase)).xml;
            Assert.Contains("<file>README</file>", list);
            Assert.Contains("<file>a.xml</file>", list);
            Assert.Contains("<file>b.xml</file>", list);
        }

        [Fact]
        public void GetAllFilesFromSFTP_NETDownloadsEveryFileAlsoOneWithoutExtension()
        {
            Succeeds(Open(() => vik.GetAllFilesFromSFTP_NET(Key.Value, User, Passphrase, local)));
            Assert.Equal(new[] { "README", "a.xml", "b.xml" }, SavedFiles());
            Assert.Equal("no extension", File.ReadAllText(local + "README"));
        }

        [Fact]
        public void GetAllFilesFromSFTPDownloadsEveryFileAlsoOneWithoutExtension()
        {
            Succeeds(Open(() => vik.GetAllFilesFromSFTP(ComKey(), User, Passphrase, local)));
            Assert.Equal(new[] { "README", "a.xml", "b.xml" }, SavedFiles());
        }

        [Fact]
        public void GetFilesFromSFTPWithFilter_NETDownloadsTheMatches()
        {
            // Of README, a.xml and b.xml, the filter "b." picks only b.xml.
            Succeeds(Open(() => vik.GetFilesFromSFTPWithFilter_NET(Key.Value, User, Passphrase, local, "b.")));
            Assert.Equal(new[] { "b.xml" }, SavedFiles());
        }

        [Fact]
        public void GetFilesFromSFTPWithFilterDownloadsTheMatches()
        {
            Succeeds(Open(() => vik.GetFilesFromSFTPWithFilter(ComKey(), User, Passphrase, local, "READ")));
            Assert.Equal(new[] { "README" }, SavedFiles());
        }

        [Fact]
        public void GetFilesWithFilterFromSFTPXML_NETGivesEachMatchAsXmlOrItsError()
        {
            // a.xml gains an XML declaration, yet its invoice root still appears as an element
            // under content.
            File.WriteAllText(Remote("out", "a.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\"?><invoice id=\"1\"><amount>10</amount></invoice>");
            XmlDocument files = new XmlDocument();
            // "|" separates patterns: "a.|READ" selects a.xml and README, and the count of two
            // below checks that nothing else matched.
            files.LoadXml(Open(() => vik.GetFilesWithFilterFromSFTPXML_NET(Key.Value, User, Passphrase, "a.|READ")).OuterXml);
            Assert.Equal("10", files.SelectSingleNode("/files/file[text()='a.xml']/content/invoice[@id='1']/amount").InnerText);
            // README is not XML, so its content holds an error element instead of a document.
            Assert.NotNull(files.SelectSingleNode("/files/file[text()='README']/content/error"));
            Assert.Equal(2, files.SelectNodes("/files/file").Count);
        }

        [Fact]
        public void GetFilesWithFilterFromSFTPXMLGivesEachMatchWithoutItsRoot()
        {
            XmlDocument files = new XmlDocument();
            files.LoadXml(Open(() => vik.GetFilesWithFilterFromSFTPXML(ComKey(), User, Passphrase, ".xml")).xml);
            // The COM form puts the root's children, not the invoice root itself, under content.
            Assert.Equal("10", files.SelectSingleNode("/files/file[text()='a.xml']/content/amount").InnerText);
            Assert.Equal("20", files.SelectSingleNode("/files/file[text()='b.xml']/content/amount").InnerText);
        }

        [Fact]
        public void GetFilesWithFilterFromSFTPXMLBase64_NETGivesEachMatchInBase64()
        {
            XmlDocument files = Open(() => vik.GetFilesWithFilterFromSFTPXMLBase64_NET(Key.Value, User, Passphrase, "READ|b.x"));
            // Each match comes back as the file's raw bytes in base64, named by a filename
            // attribute.
            Assert.Equal("no extension", Encoding.UTF8.GetString(Convert.FromBase64String(files.SelectSingleNode("/files/file[@filename='README']").InnerText)));
            Assert.Equal(File.ReadAllBytes(Remote("out", "b.xml")), Convert.FromBase64String(files.SelectSingleNode("/files/file[@filename='b.xml']").InnerText));
            Assert.Equal(2, files.SelectNodes("/files/file").Count);
        }

        [Fact]
        public void GetSpecificFileFromSFTPXML_NETGivesTheDocument()
        {
            XmlDocument doc = Open(() => vik.GetSpecificFileFromSFTPXML_NET(Key.Value, User, Passphrase, "b.xml"));
            // OuterXml matches the file text exactly, so the document is loaded as is, with no
            // wrapper.
            Assert.Equal("<invoice id=\"2\"><amount>20</amount></invoice>", doc.OuterXml);
        }

        [Fact]
        public void GetSpecificFileFromSFTPXMLGivesTheDocumentOrTheParseError()
        {
            Assert.Equal("<invoice id=\"2\"><amount>20</amount></invoice>", Open(() => vik.GetSpecificFileFromSFTPXML(ComKey(), User, Passphrase, "b.xml")).xml);
            // README is not XML, so the COM form returns an error element in place of the
            // document.
            Assert.Contains("<error>", Open(() => vik.GetSpecificFileFromSFTPXML(ComKey(), User, Passphrase, "README")).xml);
        }

        [Fact]
        public void GetSpecificFileFromSFTP_NETSavesTheFileAlsoOneWithoutExtension()
        {
            Succeeds(Open(() => vik.GetSpecificFileFromSFTP_NET(Key.Value, User, Passphrase, "README", local)));
            Assert.Equal("no extension", File.ReadAllText(local + "README"));
            // A name missing from out gives error 11.
            Assert.Equal("11", Open(() => vik.GetSpecificFileFromSFTP_NET(Key.Value, User, Passphrase, "none.xml", local)).DocumentElement.InnerText);
        }

        [Fact]
        public void GetSpecificFileFromSFTPSavesTheFile()
        {
            Succeeds(Open(() => vik.GetSpecificFileFromSFTP(ComKey(), User, Passphrase, "a.xml", local)));
            // Only the named file is saved locally.
            Assert.Equal(new[] { "a.xml" }, SavedFiles());
        }
    }
}
