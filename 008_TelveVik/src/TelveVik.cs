/*
 * Exposes SFTP transfers, RSA key generation and mail sending to COM callers. Each operation comes
 * twice: once with System.Xml XmlDocument objects (the _NET members) and once with MSXML
 * DOMDocument30 objects. Every SFTP call uses a fresh SFtp object in one fixed order: unlock,
 * connect to the configured host, decrypt the caller's OpenSSH private key with the given
 * password, authenticate, initialize SFTP, then work in the remote "in" or "out" directory. The
 * key document built by CreateRSAKey is the one later calls read <privatekey> and <publickey>
 * from. Results come back as small XML documents: <success>, <files>, or <error> holding a numeric
 * code or an exception message.
 */
using Chilkat;
using System;
using System.Configuration.Assemblies;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Xml;
using MSXML2;

namespace TelveVik
{
    /// <summary>
    /// Registers the class for COM creation under this fixed GUID. With ClassInterfaceType.None no
    /// class interface is generated, so COM clients reach the members only through the interfaces
    /// the class implements, such as ITelveVik.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("5C643B56-6135-42E3-AFAE-A7506F2562FD")]
    [System.Runtime.InteropServices.ClassInterface(ClassInterfaceType.None)]
    public class TelveVik : ITelveVik
    {
        #region Private Constants
        public static string privateKeyName = "encrypted_openssh_RSA";
        /// <summary>
        /// File name given to the public-key attachment that both SendMail variants add to the
        /// outgoing message.
        /// </summary>
        public static string publicKeyName = "public_openssh_RSA";
        // The SFTP server: appSettings "TelveVik.SftpHost" and "TelveVik.SftpPort", else the fixed address.
        private static int port = int.Parse(System.Configuration.ConfigurationManager.AppSettings["TelveVik.SftpPort"] ?? "22");
        /// <summary>
        /// Both static values are read once, when the type is first used. A missing port setting
        /// falls back to 22. A port setting that is present but not numeric makes int.Parse throw
        /// during type initialization, so every later use of the class fails with a
        /// TypeInitializationException. All SFTP methods connect to this host and port; none of
        /// them take host or port as arguments.
        /// </summary>
        private static string sftpHost = System.Configuration.ConfigurationManager.AppSettings["TelveVik.SftpHost"] ?? "203.0.113.10";
        /// <summary>
        /// Passed to SFtp.UnlockComponent at the start of every SFTP call. Each SFTP method first
        /// checks that it is non-empty; if it is empty, the method returns error code "14" without
        /// creating a connection.
        /// </summary>
        private static string chilkatKey = "YOUR-CHILKAT-UNLOCK-CODE";
        private static string keyLocation = string.Empty;
        #endregion

        /// <summary>
        /// COM activation needs a public parameterless constructor. The object keeps no
        /// per-instance state, so every call stands alone and builds its own connection.
        /// </summary>
        public TelveVik() { }

        #region ITelveVik Members
        /// <summary>
        /// Returns the public address of this machine as seen from outside, by asking an external
        /// echo service that replies with the address as plain text.
        /// </summary>
        public string GetPublicIP()
        {
            using (var webClient = new WebClient())
            {
                // Trim removes surrounding whitespace, such as a trailing newline in the reply.
                // Nothing here catches exceptions, so a network failure reaches the caller as a
                // WebException rather than as an <error> document.
                return webClient.DownloadString("http://icanhazip.com").Trim();
            }
        }

        /// <summary>
        /// Mails the public half of a key document as an attachment and returns &lt;success/&gt; or
        /// an &lt;error&gt; document. The validation codes are "22" for a null key document and
        /// "23" when no non-empty &lt;publickey&gt; element is found; any failure while sending
        /// returns the exception's full message. The port parameter is the SMTP port and hides the
        /// static SFTP port field inside this method.
        /// </summary>
        public XmlDocument SendMail_NET(XmlDocument xmlKey,
                                    string recipient, 
                                    string sender, 
                                    string subject,  
                                    string body,
                                    string host, 
                                    int port, 
                                    bool enableSSL,
                                    bool useDefaultCredentials = true,
                                    string userName = ""
                                    , string password = "")
        {
            if (xmlKey == null)
                return CreateErrorMessage_NET("22");

            // Takes the text of the first <publickey> element anywhere in the document. Both the
            // bare <key> document and the <success><key> wrapper returned by CreateRSAKey_NET
            // therefore work as input.
            string publicKey = GetPublicKeyFromXml(xmlKey);

            if (string.IsNullOrEmpty(publicKey))
                return CreateErrorMessage_NET("23");

            try
            {
                // The using block disposes the SmtpClient when the method returns by either path.
                // The message is built inside the block and sent synchronously.
                using (var smtpClient = new SmtpClient(host))
                {
                    smtpClient.Port = port;
                    smtpClient.EnableSsl = enableSSL;

                    // With default credentials, the identity of the running process is offered to
                    // the server. Otherwise userName and password form explicit credentials; with
                    // their default empty strings, that is an empty login.
                    if (useDefaultCredentials)
                        smtpClient.UseDefaultCredentials = useDefaultCredentials;
                    else
                        smtpClient.Credentials = new NetworkCredential(userName, password);

                    // MailMessage parses sender and recipient as addresses at this point. A
                    // malformed address throws FormatException, which the catch below turns into
                    // an <error> holding the exception message.
                    var message = new MailMessage(sender, recipient);
                    message.Subject = subject;
                    // The body is always marked as HTML, so text passed in body is rendered as
                    // markup by the receiving client.
                    message.IsBodyHtml = true;
                    message.Body = body;

                    
                    // The key text is encoded as UTF-8 into an in-memory stream and attached under
                    // publicKeyName, so no file is written to disk.
                    message.Attachments.Add(new Attachment(new MemoryStream(Encoding.UTF8.GetBytes(publicKey)), publicKeyName));

                    smtpClient.Send(message);

                    return CreateSuccesMessage_NET();
                }
            }
            catch (Exception oException)
            {
                // In this variant the error keeps the exception message at full length; the MSXML
                // variant shortens it.
                return CreateErrorMessage_NET(oException.Message);
            }
        }

        /// <summary>
        /// MSXML twin of SendMail_NET, returning the same codes "22" and "23". Here the null and
        /// key checks sit inside the try. Any exception message longer than 245 characters is cut
        /// to its first 245 characters before it is placed in the &lt;error&gt; element.
        /// </summary>
        public DOMDocument30 SendMail(DOMDocument30 xmlKey, 
                                    string recipient, 
                                    string sender, 
                                    string subject,  
                                    string body,
                                    string host, 
                                    int port, 
                                    bool enableSSL,
                                    bool useDefaultCredentials = true,
                                    string userName = ""
                                    , string password = "")
        {
            try
            {
                if (xmlKey == null)
                    return CreateErrorMessage("22");

                // Uses the DOMDocument30 overload of GetPublicKeyFromXml, which reads the
                // element's text property.
                string publicKey = GetPublicKeyFromXml(xmlKey);

                if (string.IsNullOrEmpty(publicKey))
                    return CreateErrorMessage("23");

                using (var smtpClient = new SmtpClient(host))
                {
                    smtpClient.Port = port;
                    smtpClient.EnableSsl = enableSSL;

                    if (useDefaultCredentials)
                        smtpClient.UseDefaultCredentials = useDefaultCredentials;
                    else
                        smtpClient.Credentials = new NetworkCredential(userName, password);

                    // The four-argument constructor sets subject and body directly, which gives
                    // the same message that SendMail_NET builds with separate assignments.
                    var message = new MailMessage(sender, recipient, subject, body);
                    message.IsBodyHtml = true;
                    message.Attachments.Add(new Attachment(new MemoryStream(Encoding.UTF8.GetBytes(publicKey)), publicKeyName));

                    smtpClient.Send(message);

                    return CreateSuccesMessage();
                }
            }
            catch (Exception oException)
            {
                // Truncation rule shared by the MSXML methods: a 300-character message becomes its
                // first 245 characters, while a message of 245 characters or fewer passes
                // unchanged.
                if (oException.Message.Length > 245)
                    return CreateErrorMessage(oException.Message.Substring(0, 245));
                return CreateErrorMessage(oException.Message);
            }
        }

        /// <summary>
        /// Generates a new 2048-bit RSA key pair with public exponent 65537 and returns
        /// &lt;success&gt;&lt;key&gt;&lt;privatekey&gt;…&lt;/privatekey&gt;&lt;publickey&gt;…&lt;/publickey&gt;&lt;/key&gt;&lt;/success&gt;.
        /// The private half is exported as an OpenSSH key encrypted with password, so the same
        /// password must later be passed to the SFTP methods to load it. Error codes are "20" for
        /// an empty or null password, "1" when generation fails, "2" when the private export is
        /// empty and "3" when the public export is empty. Exceptions return their message.
        /// </summary>
        public XmlDocument CreateRSAKey_NET(string password)
        {

            try
            {
                if (string.IsNullOrEmpty(password))
                    return CreateErrorMessage_NET("20");

                SshKey key = new SshKey();
                // The bit length is fixed, so callers cannot choose a key size; 65537 below is the
                // public exponent passed with it.
                int bitLength = 2048;
                string ssKeystring = string.Empty;

                bool success = key.GenerateRsaKey(bitLength, 65537);
                if (!success)
                    return CreateErrorMessage_NET("1");

                // The password must be set before ToOpenSshPrivateKey(true). The true argument
                // asks for the encrypted form, and the encryption uses this password.
                key.Password = password;
                ssKeystring = key.ToOpenSshPrivateKey(true);

                if (string.IsNullOrEmpty(ssKeystring))
                    return CreateErrorMessage_NET("2");

                // Builds an intermediate document: <key> with <privatekey> first, then
                // <publickey>. CreateSuccesKeyMessage_NET later copies these two elements into the
                // returned document.
                var xmlKey = new XmlDocument();
                var privateTag = xmlKey.CreateElement("key");
                var privateKeyTag = xmlKey.CreateElement("privatekey");
                privateKeyTag.InnerText = ssKeystring;
                privateTag.AppendChild(privateKeyTag);

                // ssKeystring is reused here. The private text is already stored in the element
                // above, so overwriting the variable with the RFC 4716 public key text loses
                // nothing.
                ssKeystring = key.ToRfc4716PublicKey();
                if (string.IsNullOrEmpty(ssKeystring))
                    return CreateErrorMessage_NET("3");

                var publicKeyTag = xmlKey.CreateElement("publickey");
                publicKeyTag.InnerText = ssKeystring;
                privateTag.AppendChild(publicKeyTag);

                // The <key> element becomes the document root only after both children exist. An
                // earlier return with "3" discards the whole intermediate document.
                xmlKey.AppendChild(privateTag);

                return CreateSuccesKeyMessage_NET(xmlKey);
            }
            catch (Exception oException)
            {
                return CreateErrorMessage_NET(oException.Message);
            }
        }

        /// <summary>
        /// MSXML twin of CreateRSAKey_NET, with the same generation steps and error codes.
        /// Exception messages over 245 characters are truncated.
        /// </summary>
        public DOMDocument30 CreateRSAKey(string password)
        {

            try
            {
                if (string.IsNullOrEmpty(password))
                    return CreateErrorMessage("20");

                SshKey key = new SshKey();
                int bitLength = 2048;
                string ssKeystring = string.Empty;

                bool success = key.GenerateRsaKey(bitLength, 65537);
                if (!success)
                    return CreateErrorMessage("1");

                key.Password = password;
                ssKeystring = key.ToOpenSshPrivateKey(true);

                if (string.IsNullOrEmpty(ssKeystring))
                    return CreateErrorMessage("2");

                // Builds the <key> document with MSXML calls and no XML declaration.
                // CreateSuccesKeyMessage then appends its two elements under a new <success><key>
                // root.
                DOMDocument30 xmlKey = new DOMDocument30();
                var privateTag = xmlKey.createElement("key");
                var privateKeyTag = xmlKey.createElement("privatekey");
                privateKeyTag.text = ssKeystring;
                privateTag.appendChild(privateKeyTag);

                ssKeystring = key.ToRfc4716PublicKey();
                if (string.IsNullOrEmpty(ssKeystring))
                    return CreateErrorMessage("3");

                var publicKeyTag = xmlKey.createElement("publickey");
                publicKeyTag.text = ssKeystring;
                privateTag.appendChild(publicKeyTag);

                xmlKey.appendChild(privateTag);

                return CreateSuccesKeyMessage(xmlKey);
            }
            catch (Exception oException)
            {
                if (oException.Message.Length > 245)
                    return CreateErrorMessage(oException.Message.Substring(0, 245));
                return CreateErrorMessage(oException.Message);
            }
        }

        /// <summary>
        /// Uploads every file directly inside the local directory to the remote "in" folder, each
        /// under its own name, without descending into subdirectories. Codes "22" and "24" cover a
        /// missing key document or private key. Codes "4" to "13" cover the unlock, connect, key,
        /// authentication, setup and per-file steps, and "14" means no unlock code is stored. The
        /// first failing file stops the loop, and files uploaded before it stay on the server.
        /// </summary>
        public XmlDocument UploadMultipleFilesToSFTP_NET(XmlDocument xmlKey, string userName, string password, string directory)
        {
            if (xmlKey == null)
                return CreateErrorMessage_NET("22");

            // Takes the first <privatekey> text. password is the passphrase that decrypts this
            // key, not an SFTP account password.
            string privateKey = GetPrivateKeyFromXml(xmlKey);

            if (string.IsNullOrEmpty(privateKey))
                return CreateErrorMessage_NET("24");

            try
            {
                if (!string.IsNullOrEmpty(chilkatKey))
                {
                    SFtp ftp = new SFtp();

                    bool success;
                    string handle;
                    // The SFtp object is unlocked before any connection is attempted; an unlock
                    // failure maps to "4".
                    success = ftp.UnlockComponent(chilkatKey);
                    if (!success)
                        return CreateErrorMessage_NET("4");

                    // A connection attempt gives up after 15000 ms (15 s). The 30000 ms (30 s)
                    // idle timeout applies while waiting on the server during later operations.
                    ftp.ConnectTimeoutMs = 15000;
                    ftp.IdleTimeoutMs = 30000;

                    // Connect to the desired SFTP server.
                    success = ftp.Connect(sftpHost, port);
                    if (!success)
                        return CreateErrorMessage_NET("5");

                    // Authenticate with an SSH private key.
                    SshKey sshKey = new SshKey();

                    if (string.IsNullOrEmpty(privateKey))
                        return CreateErrorMessage_NET("6");

                    // The password set on the SshKey decrypts the encrypted OpenSSH text loaded on
                    // the next line. A wrong password makes that load fail with "7".
                    sshKey.Password = password;
                    success = sshKey.FromOpenSshPrivateKey(privateKey);
                    if (!success)
                        return CreateErrorMessage_NET("7");

                    // Public-key authentication uses the decrypted key; a rejected user name or
                    // key gives "8".
                    success = ftp.AuthenticatePk(userName, sshKey);
                    if (!success)
                        return CreateErrorMessage_NET("8");

                    // After authenticating, the SFTP subsystem must be initialized:
                    success = ftp.InitializeSftp();
                    if (!success)
                        return CreateErrorMessage_NET("9");

                    /**
                    * Open new file for writing.
                    * Specify the remote filepath. It must be specified
                    * with forward slashes.
                    * If the file already exists, it is overwritten.
                    */
                    handle = ftp.OpenDir("in");
                    // Opening "in" here confirms that the folder is reachable, returning "10"
                    // otherwise. The uploads do not use this handle; they address each file by its
                    // full path instead.
                    if (handle == null)
                        return CreateErrorMessage_NET("10");

                    // DirectoryInfo does not check that the directory exists. A missing local
                    // directory makes GetFiles throw DirectoryNotFoundException, which is returned
                    // as an <error> with its message.
                    var sourceLocation = new DirectoryInfo(directory);

                    // RealPath(".", "") resolves the session's current remote directory to an
                    // absolute path, such as "/home/u". That gives upload targets such as
                    // "/home/u/in/report.csv".
                    var orignPath = ftp.RealPath(".", "");

                    // GetFiles lists only the top level of the directory, and in no guaranteed
                    // order.
                    foreach (var fileToUpload in sourceLocation.GetFiles())
                    {
                        // writeOnly with createTruncate creates the remote file or empties an
                        // existing one, so uploading again replaces the old content.
                        handle = ftp.OpenFile(orignPath + "/in/" + fileToUpload.Name, "writeOnly", "createTruncate");
                        if (handle == null)
                            return CreateErrorMessage_NET("11");

                        // UploadFile sends the local file's bytes through the open remote handle.
                        success = ftp.UploadFile(handle, fileToUpload.FullName);
                        if (!success)
                            return CreateErrorMessage_NET("12");

                        // Close the file and we're done.
                        success = ftp.CloseHandle(handle);
                        // A failed close stops the run with "13", even though the file's data was
                        // already sent.
                        if (!success)
                            return CreateErrorMessage_NET("13");
                    }

                    // Reached only when every file succeeded. An empty local directory also ends
                    // here and returns <success/>.
                    ftp.Disconnect();

                    return CreateSuccesMessage_NET();
                }
                else
                    return CreateErrorMessage_NET("14");
            }
            catch (Exception oException)
            {
                return CreateErrorMessage_NET(oException.Message);
            }
        }

        /// <summary>
        /// MSXML twin of UploadMultipleFilesToSFTP_NET. All checks run inside the try, and an empty
        /// private key is reported only as "24".
        /// </summary>
        public DOMDocument30 UploadMultipleFilesToSFTP(DOMDocument30 xmlKey, string userName, string password, string directory)
        {
            try
            {
                if (xmlKey == null)
                    return CreateErrorMessage("22");

                string privateKey = GetPrivateKeyFromXml(xmlKey);

                if (string.IsNullOrEmpty(privateKey))
                    return CreateErrorMessage("24");

                if (!string.IsNullOrEmpty(chilkatKey))
                {
                    SFtp ftp = new SFtp();

                    bool success;
                    string handle;
                    success = ftp.UnlockComponent(chilkatKey);
                    if (!success)
                        return CreateErrorMessage("4");

                    ftp.ConnectTimeoutMs = 15000;
                    ftp.IdleTimeoutMs = 30000;

                    // Connect to the desired SFTP server.
                    success = ftp.Connect(sftpHost, port);
                    if (!success)
                        return CreateErrorMessage("5");

                    // Authenticate with an SSH private key.
                    SshKey sshKey = new SshKey();

                    sshKey.Password = password;
                    success = sshKey.FromOpenSshPrivateKey(privateKey);
                    if (!success)
                        return CreateErrorMessage("7");

                    success = ftp.AuthenticatePk(userName, sshKey);
                    if (!success)
                        return CreateErrorMessage("8");

                    // After authenticating, the SFTP subsystem must be initialized:
                    success = ftp.InitializeSftp();
                    if (!success)
                        return CreateErrorMessage("9");

                    handle = ftp.OpenDir("in");
                    if (handle == null)
                        return CreateErrorMessage("10");

                    var sourceLocation = new DirectoryInfo(directory);

                    // Each remote target is the absolute current directory, plus "/in/", plus the
                    // local file name; for example "/data" + "/in/" + "a.txt".
                    var orignPath = ftp.RealPath(".", "");

                    // The first failed open, upload or close returns at once, and later files are
                    // not attempted.
                    foreach (var fileToUpload in sourceLocation.GetFiles())
                    {
                        handle = ftp.OpenFile(orignPath + "/in/" + fileToUpload.Name, "writeOnly", "createTruncate");
                        if (handle == null)
                            return CreateErrorMessage("11");

                        success = ftp.UploadFile(handle, fileToUpload.FullName);
                        if (!success)
                            return CreateErrorMessage("12");

                        // Close the file and we're done.
                        success = ftp.CloseHandle(handle);
                        if (!success)
                            return CreateErrorMessage("13");
                    }

                    ftp.Disconnect();

                    return CreateSuccesMessage();
                }
                else
                    return CreateErrorMessage("14");
            }
            catch (Exception oException)
            {
                if (oException.Message.Length > 245)
                    return CreateErrorMessage(oException.Message.Substring(0, 245));
                return CreateErrorMessage(oException.Message);
            }
        }

        /// <summary>
        /// Serializes doc and writes it as text to one remote file in "in". An empty fileName is
        /// replaced by a new GUID followed by ".xml", so repeated calls without a name do not
        /// overwrite each other. A given name overwrites any remote file of that name, and an empty
        /// encoding falls back to utf-8.
        /// </summary>
        public XmlDocument UploadFileToSFTPXML_NET(XmlDocument xmlKey, string userName, string password, XmlDocument doc,
            string fileName = "",
            string encoding = "utf-8")
        {
            if (xmlKey == null)
                return CreateErrorMessage_NET("22");

            // Both null and "" are replaced, so WriteFileText always receives a charset name.
            if (string.IsNullOrEmpty(encoding))
                encoding = "utf-8";

            string privateKey = GetPrivateKeyFromXml(xmlKey);

            if (string.IsNullOrEmpty(privateKey))
                return CreateErrorMessage_NET("24");

            try
            {
                if (!string.IsNullOrEmpty(chilkatKey))
                {
                    SFtp ftp = new SFtp();

                    bool success;
                    string handle;
                    success = ftp.UnlockComponent(chilkatKey);
                    if (!success)
                        return CreateErrorMessage_NET("4");

                    ftp.ConnectTimeoutMs = 15000;
                    ftp.IdleTimeoutMs = 30000;

                    // Connect to the desired SFTP server.
                    success = ftp.Connect(sftpHost, port);
                    if (!success)
                        return CreateErrorMessage_NET("5");

                    // Authenticate with an SSH private key.
                    SshKey sshKey = new SshKey();

                    if (string.IsNullOrEmpty(privateKey))
                        return CreateErrorMessage_NET("6");

                    sshKey.Password = password;
                    success = sshKey.FromOpenSshPrivateKey(privateKey);
                    if (!success)
                        return CreateErrorMessage_NET("7");

                    success = ftp.AuthenticatePk(userName, sshKey);
                    if (!success)
                        return CreateErrorMessage_NET("8");

                    // After authenticating, the SFTP subsystem must be initialized:
                    success = ftp.InitializeSftp();
                    if (!success)
                        return CreateErrorMessage_NET("9");

                    handle = ftp.OpenDir("in");
                    if (handle == null)
                        return CreateErrorMessage_NET("10");

                    // The name is generated only after connection, authentication and SFTP setup
                    // have all succeeded.
                    if (string.IsNullOrEmpty(fileName))
                        fileName = Guid.NewGuid().ToString() + ".xml";

                    var orignPath = ftp.RealPath(".", "");

                    // The target path is absolute: the current remote directory, then "/in/", then
                    // the name.
                    handle = ftp.OpenFile(orignPath + "/in/" + fileName, "writeOnly", "createTruncate");
                    if (handle == null)
                        return CreateErrorMessage_NET("11");

                    // doc.OuterXml is written in the lower-cased charset, so "UTF-8" becomes
                    // "utf-8". A null doc throws NullReferenceException here, and the catch
                    // returns it as an <error>.
                    success = ftp.WriteFileText(handle, encoding.ToLower(), doc.OuterXml);
                    if (!success)
                        return CreateErrorMessage_NET("12");

                    // Close the file and we're done.
                    success = ftp.CloseHandle(handle);
                    if (!success)
                        return CreateErrorMessage_NET("13");

                    ftp.Disconnect();

                    return CreateSuccesMessage_NET();
                }
                else
                    return CreateErrorMessage_NET("14");
            }
            catch (Exception oException)
            {
                return CreateErrorMessage_NET(oException.Message);
            }
        }

        /// <summary>
        /// MSXML twin of UploadFileToSFTPXML_NET. It applies the encoding default before checking
        /// the key, and writes doc.xml, MSXML's serialized form of the document.
        /// </summary>
        public DOMDocument30 UploadFileToSFTPXML(DOMDocument30 xmlKey, string userName, string password, DOMDocument30 doc,
            string fileName = "",
            string encoding = "utf-8")
        {
            try
            {
                if (string.IsNullOrEmpty(encoding))
                    encoding = "utf-8";

                if (xmlKey == null)
                    return CreateErrorMessage("22");

                string privateKey = GetPrivateKeyFromXml(xmlKey);

                if (string.IsNullOrEmpty(privateKey))
                    return CreateErrorMessage("24");

                if (!string.IsNullOrEmpty(chilkatKey))
                {
                    SFtp ftp = new SFtp();

                    bool success;
                    string handle;
                    success = ftp.UnlockComponent(chilkatKey);
                    if (!success)
                        return CreateErrorMessage("4");

                    ftp.ConnectTimeoutMs = 15000;
                    ftp.IdleTimeoutMs = 30000;

                    // Connect to the desired SFTP server.
                    success = ftp.Connect(sftpHost, port);
                    if (!success)
                        return CreateErrorMessage("5");

                    // Authenticate with an SSH private key.
                    SshKey sshKey = new SshKey();

                    sshKey.Password = password;
                    success = sshKey.FromOpenSshPrivateKey(privateKey);
                    if (!success)
                        return CreateErrorMessage("7");

                    success = ftp.AuthenticatePk(userName, sshKey);
                    if (!success)
                        return CreateErrorMessage("8");

                    // After authenticating, the SFTP subsystem must be initialized:
                    success = ftp.InitializeSftp();
                    if (!success)
                        return CreateErrorMessage("9");

                    handle = ftp.OpenDir("in");
                    if (handle == null)
                        return CreateErrorMessage("10");

                    if (string.IsNullOrEmpty(fileName))
                        fileName = Guid.NewGuid().ToString() + ".xml";

                    var orignPath = ftp.RealPath(".", "");

                    handle = ftp.OpenFile(orignPath + "/in/" + fileName, "writeOnly", "createTruncate");
                    if (handle == null)
                        return CreateErrorMessage("11");

                    // doc.xml is MSXML's serialization of the whole document, written in the same
                    // lower-cased charset.
                    success = ftp.WriteFileText(handle, encoding.ToLower(), doc.xml);
                    if (!success)
                        return CreateErrorMessage("12");

                    // Close the file and we're done.
                    success = ftp.CloseHandle(handle);
                    if (!success)
                        return CreateErrorMessage("13");

                    ftp.Disconnect();

                    return CreateSuccesMessage();
                }
                else
                    return CreateErrorMessage("14");
            }
            catch (Exception oException)
            {
                if (oException.Message.Length > 245)
                    return CreateErrorMessage(oException.Message.Substring(0, 245));
                return CreateErrorMessage(oException.Message);
            }
        }

        /// <summary>
        /// Uploads one local file, given by its full path, to the remote "in" folder under its bare
        /// file name, overwriting any remote file of that name.
        /// </summary>
        public XmlDocument UploadFileToSFTP_NET(XmlDocument xmlKey, string userName, string password, string file)
        {
            if (xmlKey == null)
                return CreateErrorMessage_NET("22");

            string privateKey = GetPrivateKeyFromXml(xmlKey);

            if (string.IsNullOrEmpty(privateKey))
                return CreateErrorMessage_NET("24");

            try
            {
                if (!string.IsNullOrEmpty(chilkatKey))
                {
                    SFtp ftp = new SFtp();

                    bool success;
                    string handle;
                    success = ftp.UnlockComponent(chilkatKey);
                    if (!success)
                        return CreateErrorMessage_NET("4");

                    ftp.ConnectTimeoutMs = 15000;
                    ftp.IdleTimeoutMs = 30000;

                    // Connect to the desired SFTP server.
                    success = ftp.Connect(sftpHost, port);
                    if (!success)
                        return CreateErrorMessage_NET("5");

                    // Authenticate with an SSH private key.
                    SshKey sshKey = new SshKey();

                    if (string.IsNullOrEmpty(privateKey))
                        return CreateErrorMessage_NET("6");

                    sshKey.Password = password;
                    success = sshKey.FromOpenSshPrivateKey(privateKey);
                    if (!success)
                        return CreateErrorMessage_NET("7");

                    success = ftp.AuthenticatePk(userName, sshKey);
                    if (!success)
                        return CreateErrorMessage_NET("8");

                    // After authenticating, the SFTP subsystem must be initialized:
                    success = ftp.InitializeSftp();
                    if (!success)
                        return CreateErrorMessage_NET("9");

                    /**
                    * Open new file for writing.
                    * Specify the remote filepath. It must be specified
                    * with forward slashes.
                    * If the file already exists, it is overwritten.
                    */
                    handle = ftp.OpenDir("in");
                    if (handle == null)
                        return CreateErrorMessage_NET("10");

                    var fileName = file.Substring(file.LastIndexOfAny(new[] { '\\', '/' }) + 1);

                    var orignPath = ftp.RealPath(".", "");

                    // As with the other uploads, createTruncate replaces any existing remote file
                    // of this name.
                    handle = ftp.OpenFile(orignPath + "/in/" + fileName, "writeOnly", "createTruncate");
                    if (handle == null)
                        return CreateErrorMessage_NET("11");

                    // The full local path is read here; if the file cannot be read or sent, the
                    // result is "12".
                    success = ftp.UploadFile(handle, file);
                    if (!success)
                        return CreateErrorMessage_NET("12");

                    // Close the file and we're done.
                    success = ftp.CloseHandle(handle);
                    if (!success)
                        return CreateErrorMessage_NET("13");

                    ftp.Disconnect();

                    return CreateSuccesMessage_NET();
                }
                else
                    return CreateErrorMessage_NET("14");
            }
            catch (Exception oException)
            {
                return CreateErrorMessage_NET(oException.Message);
            }
        }

        /// <summary>
        /// MSXML twin of UploadFileToSFTP_NET, with the same remote naming and the 245-character
        /// error truncation.
        /// </summary>
        public DOMDocument30 UploadFileToSFTP(DOMDocument30 xmlKey, string userName, string password, string file)
        {
            try
            {
                if (xmlKey == null)
                    return CreateErrorMessage("22");

                string privateKey = GetPrivateKeyFromXml(xmlKey);

                if (string.IsNullOrEmpty(privateKey))
                    return CreateErrorMessage("24");

                if (!string.IsNullOrEmpty(chilkatKey))
                {
                    SFtp ftp = new SFtp();

                    bool success;
                    string handle;
                    success = ftp.UnlockComponent(chilkatKey);
                    if (!success)
                        return CreateErrorMessage("4");

                    ftp.ConnectTimeoutMs = 15000;
                    ftp.IdleTimeoutMs = 30000;

                    // Connect to the desired SFTP server.
                    success = ftp.Connect(sftpHost, port);
                    if (!success)
                        return CreateErrorMessage("5");

                    // Authenticate with an SSH private key.
                    SshKey sshKey = new SshKey();

                    sshKey.Password = password;
                    success = sshKey.FromOpenSshPrivateKey(privateKey);
                    if (!success)
                        return CreateErrorMessage("7");

                    success = ftp.AuthenticatePk(userName, sshKey);
                    if (!success)
                        return CreateErrorMessage("8");

                    // After authenticating, the SFTP subsystem must be initialized:
                    success = ftp.InitializeSftp();
                    if (!success)
                        return CreateErrorMessage("9");

                    /**
                    * Open new file for writing.
                    * Specify the remote filepath. It must be specified
                    * with forward slashes.
                    * If the file already exists, it is overwritten.
                    */
                    handle = ftp.OpenDir("in");
                    if (handle == null)
                        return CreateErrorMessage("10");

                    // Same name extraction as in the _NET variant: "/tmp/x/b.txt" gives "b.txt".
                    var fileName = file.Substring(file.LastIndexOfAny(new[] { '\\', '/' }) + 1);

                    var orignPath = ftp.RealPath(".", "");

                    handle = ftp.OpenFile(orignPath + "/in/" + fileName, "writeOnly", "createTruncate");
                    if (handle == null)
                        return CreateErrorMessage("11");

                    success = ftp.UploadFile(handle, file);
                    if (!success)
                        return CreateErrorMessage("12");

                    // Close the file and we're done.
                    success = ftp.CloseHandle(handle);
                    if (!success)
                        return CreateErrorMessage("13");

                    ftp.Disconnect();

                    return CreateSuccesMessage();
                }
                else
                    return CreateErrorMessage("14");
            }
            catch (Exception oException)
            {
                if (oException.Message.Length > 245)
                    return CreateErrorMessage(oException.Message.Substring(0, 245));
                return CreateErrorMessage(oException.Message);
            }
        }
        
        public XmlDocument GetFileListFromSFTP_NET(XmlDocument xmlKey, string userName, string password)
        {
            if (xmlKey == null)
                return CreateErrorMessage_NET("22");

            string privateKey = GetPrivateKeyFromXml(xmlKey);

            if (string.IsNullOrEmpty(privateKey))
                return CreateErrorMessage_NET("24");

            try
            {
                if (!string.IsNullOrEmpty(chilkatKey))
                {
                    SFtp ftp = new SFtp();

                    bool success;
                    string handle;
                    success = ftp.UnlockComponent(chilkatKey);
                    if (!success)
                        return CreateErrorMessage_NET("4");

                    ftp.ConnectTimeoutMs = 15000;
                    ftp.IdleTimeoutMs = 30000;

                    // Connect to the desired SFTP server.
                    success = ftp.Connect(sftpHost, port);
                    if (!success)
                        return CreateErrorMessage_NET("5");

                    // Authenticate with an SSH private key.
                    SshKey sshKey = new SshKey();

                    if (string.IsNullOrEmpty(privateKey))
                        return CreateErrorMessage_NET("6");

                    sshKey.Password = password;
                    success = sshKey.FromOpenSshPrivateKey(privateKey);

                    if (!success)
                        return CreateErrorMessage_NET("7");

                    success = ftp.AuthenticatePk(userName, sshKey);
                    if (!success)
                        return CreateErrorMessage_NET("8");

                    // After authenticating, the SFTP subsystem must be initialized:
                    success = ftp.InitializeSftp();
                    if (!success)
                        return CreateErrorMessage_NET("9");

                    handle = ftp.OpenDir("out");
                    if (handle == null)
                        return CreateErrorMessage_NET("17");

                    // Open the file dir list and download...
                    var dirListing = ftp.ReadDir(handle);
                    // ReadDir returns the listing for the open directory handle, or null on
                    // failure, which gives "15".
                    if (dirListing == null)
                        return CreateErrorMessage_NET("15");

                    int i = 0;
                    int n = 0;
                    // NumFilesAndDirs counts files and directories together. Zero entries produce
                    // an empty <files/> element.
                    n = dirListing.NumFilesAndDirs;

                    var fileNamesList = new List<string>();

                    for (i = 0; i < n; i++)
                    {
                        // The new SFtpFile is replaced at once by the object GetFileObject
                        // returns, and only its Filename is kept.
                        var fInfo = new SFtpFile();
                        fInfo = dirListing.GetFileObject(i);

                        fileNamesList.Add(fInfo.Filename);
                    }

                    // This method closes the directory handle and reports a failed close as "16".
                    success = ftp.CloseHandle(handle);
                    if (!success)
                        return CreateErrorMessage_NET("16");

                    ftp.Disconnect();

                    return CreateFileListDocument_NET(fileNamesList);
                }
                else
                {
                    return CreateErrorMessage_NET("14");
                }
            }
            catch (Exception oException)
            {
                return CreateErrorMessage_NET(oException.Message);
            }

        }

        /// <summary>
        /// MSXML twin of GetFileListFromSFTP_NET, returning the same &lt;files&gt; list as a
        /// DOMDocument30.
        /// </summary>
        public DOMDocument30 GetFileListFromSFTP(DOMDocument30 xmlKey, string userName, string password)
        {
            try
            {
                if (xmlKey == null)
                    return CreateErrorMessage("22");

                string privateKey = GetPrivateKeyFromXml(xmlKey);

                if (string.IsNullOrEmpty(privateKey))
                    return CreateErrorMessage("24");

                if (!string.IsNullOrEmpty(chilkatKey))
                {
                    SFtp ftp = new SFtp();

                    bool success;
                    string handle;
                    success = ftp.UnlockComponent(chilkatKey);
                    if (!success)
                        return CreateErrorMessage("4");

                    ftp.ConnectTimeoutMs = 15000;
                    ftp.IdleTimeoutMs = 30000;

                    // Connect to the desired SFTP server.
                    success = ftp.Connect(sftpHost, port);
                    if (!success)
                        return CreateErrorMessage("5");

                    // Authenticate with an SSH private key.
                    SshKey sshKey = new SshKey();

                    sshKey.Password = password;
                    success = sshKey.FromOpenSshPrivateKey(privateKey);

                    if (!success)
                        return CreateErrorMessage("7");

                    success = ftp.AuthenticatePk(userName, sshKey);
                    if (!success)
                        return CreateErrorMessage("8");

                    // After authenticating, the SFTP subsystem must be initialized:
                    success = ftp.InitializeSftp();
                    if (!success)
                        return CreateErrorMessage("9");

                    // Listings and downloads always read from "out", while uploads write to "in".
                    handle = ftp.OpenDir("out");
                    if (handle == null)
                        return CreateErrorMessage("17");

                    // Open the file dir list and download...
                    var dirListing = ftp.ReadDir(handle);
                    if (dirListing == null)
                        return CreateErrorMessage("15");

                    int i = 0;
                    int n = 0;
                    n = dirListing.NumFilesAndDirs;

                    var fileNamesList = new List<string>();

                    for (i = 0; i < n; i++)
                    {
                        var fInfo = new SFtpFile();
                        fInfo = dirListing.GetFileObject(i);

                        fileNamesList.Add(fInfo.Filename);
                    }

                    success = ftp.CloseHandle(handle);
                    if (!success)
                        return CreateErrorMessage("16");

                    ftp.Disconnect();

                    return CreateFileListDocument(fileNamesList);
                }
                else
                {
                    return CreateErrorMessage("14");
                }
            }
            catch (Exception oException)
            {
                if (oException.Message.Length > 245)
                    return CreateErrorMessage(oException.Message.Substring(0, 245));
                return CreateErrorMessage(oException.Message);
            }
        }

        /// <summary>
        /// Downloads every plain-named entry of the remote "out" folder into saveLocation.
        /// saveLocation is joined by plain concatenation, so it needs a trailing separator: C:\in\
        /// + a.xml gives C:\in\a.xml, but C:\in gives C:\ina.xml. The first failed open, download
        /// or close returns its code and leaves files already downloaded in place.
        /// </summary>
        public XmlDocument GetAllFilesFromSFTP_NET(XmlDocument xmlKey, string userName, string password, string saveLocation)
        {
            if (xmlKey == null)
                return CreateErrorMessage_NET("22");

            string privateKey = GetPrivateKeyFromXml(xmlKey);

            if (string.IsNullOrEmpty(privateKey))
                return CreateErrorMessage_NET("24");

            try
            {
                if (!string.IsNullOrEmpty(chilkatKey))
                {
                    SFtp ftp = new SFtp();

                    bool success;
                    string handle;
                    success = ftp.UnlockComponent(chilkatKey);
                    if (!success)
                        return CreateErrorMessage_NET("4");

                    ftp.ConnectTimeoutMs = 15000;
                    ftp.IdleTimeoutMs = 30000;

                    // Connect to the desired SFTP server.
                    success = ftp.Connect(sftpHost, port);
                    if (!success)
                        return CreateErrorMessage_NET("5");

                    // Authenticate with an SSH private key.
                    SshKey sshKey = new SshKey();

                    if (string.IsNullOrEmpty(privateKey))
                        return CreateErrorMessage_NET("6");

                    sshKey.Password = password;
                    success = sshKey.FromOpenSshPrivateKey(privateKey);
                    if (!success)
                        return CreateErrorMessage_NET("7");

                    success = ftp.AuthenticatePk(userName, sshKey);
                    if (!success)
                        return CreateErrorMessage_NET("8");

                    // After authenticating, the SFTP subsystem must be initialized:
                    success = ftp.InitializeSftp();
                    if (!success)
                        return CreateErrorMessage_NET("9");

                    handle = ftp.OpenDir("out");
                    if (handle == null)
                        return CreateErrorMessage_NET("17");

                    // Open the file dir list and download...
                    var dirListing = ftp.ReadDir(handle);
                    if (dirListing == null)
                        return CreateErrorMessage_NET("15");

                    // n is read once from the listing, so the loop walks the snapshot of the
                    // directory taken by ReadDir.
                    for (int i = 0, n = dirListing.NumFilesAndDirs; i < n; i++)
                    {
                        var fInfo = new SFtpFile();
                        fInfo = dirListing.GetFileObject(i);

                        /**
                         * Open file for reading.
                         * Specify the remote filepath. It must be specified with forward slashes.
                         * If the file does not exist or is otherwise inaccessible, then Null is returned.
                         */
                        if (!IsPlainFileName(fInfo.Filename))
                            continue;

                        // Entries reaching this point passed IsPlainFileName, which skips ".",
                        // "..", empty names and names with characters not allowed in a local file
                        // name. The local path is therefore always a single name appended to
                        // saveLocation. The remote path is, for example, "out/a.xml" when
                        // OriginalPath is "out".
                        handle = ftp.OpenFile(dirListing.OriginalPath + "/" + fInfo.Filename, "readOnly", "openExisting");
                        if (handle == null)
                            return CreateErrorMessage_NET("11");

                        // Download the file
                        var localFilePath = saveLocation + fInfo.Filename;
                        // DownloadFile writes the remote bytes to the local path; a failure gives
                        // "18".
                        success = ftp.DownloadFile(handle, localFilePath);
                        if (!success)
                            return CreateErrorMessage_NET("18");

                        // Close the file and we're done.
                        success = ftp.CloseHandle(handle);
                        if (!success)
                            return CreateErrorMessage_NET("13");

                    }

                    // Disconnect ends the session once every entry has been handled. An empty or
                    // fully skipped listing also returns <success/>.
                    ftp.Disconnect();

                    return CreateSuccesMessage_NET();
                }
                else
                {
                    return CreateErrorMessage_NET("14");
                }
            }
            catch (Exception oException)
            {
                return CreateErrorMessage_NET(oException.Message);
            }

        }

        /// <summary>
        /// MSXML twin of GetAllFilesFromSFTP_NET, with the same skip rule, local-path concatenation
        /// and error codes.
        /// </summary>
        public DOMDocument30 GetAllFilesFromSFTP(DOMDocument30 xmlKey, string userName, string password, string saveLocation)
        {
            try
            {
                if (xmlKey == null)
                    return CreateErrorMessage("22");

                string privateKey = GetPrivateKeyFromXml(xmlKey);

                if (string.IsNullOrEmpty(privateKey))
                    return CreateErrorMessage("24");

                if (!string.IsNullOrEmpty(chilkatKey))
                {
                    SFtp ftp = new SFtp();

                    bool success;
                    string handle;
                    success = ftp.UnlockComponent(chilkatKey);
                    if (!success)
                        return CreateErrorMessage("4");

                    ftp.ConnectTimeoutMs = 15000;
                    ftp.IdleTimeoutMs = 30000;

                    // Connect to the desired SFTP server.
                    success = ftp.Connect(sftpHost, port);
                    if (!success)
                        return CreateErrorMessage("5");

                    // Authenticate with an SSH private key.
                    SshKey sshKey = new SshKey();

                    sshKey.Password = password;
                    success = sshKey.FromOpenSshPrivateKey(privateKey);

                    if (!success)
                        return CreateErrorMessage("7");

                    success = ftp.AuthenticatePk(userName, sshKey);
                    if (!success)
                        return CreateErrorMessage("8");

                    // After authenticating, the SFTP subsystem must be initialized:
                    success = ftp.InitializeSftp();
                    if (!success)
                        return CreateErrorMessage("9");

                    handle = ftp.OpenDir("out");
                    if (handle == null)
                        return CreateErrorMessage("17");

                    // Open the file dir list and download...
                    var dirListing = ftp.ReadDir(handle);
                    if (dirListing == null)
                        return CreateErrorMessage("15");

                    for (int i = 0, n = dirListing.NumFilesAndDirs; i < n; i++)
                    {
                        var fInfo = new SFtpFile();
                        fInfo = dirListing.GetFileObject(i);

                        /**
                         * Open file for reading.
                         * Specify the remote filepath. It must be specified with forward slashes.
                         * If the file does not exist or is otherwise inaccessible, then Null is returned.
                         */
                        if (!IsPlainFileName(fInfo.Filename))
                            continue;

                        // Remote and local paths are built as in the _NET variant: listing path +
                        // "/" + name, and saveLocation + name.
                        handle = ftp.OpenFile(dirListing.OriginalPath + "/" + fInfo.Filename, "readOnly", "openExisting");
                        if (handle == null)
                            return CreateErrorMessage("11");

                        // Download the file
                        var localFilePath = saveLocation + fInfo.Filename;
                        success = ftp.DownloadFile(handle, localFilePath);
                        if (!success)
                            return CreateErrorMessage("18");

                        // Close the file and we're done.
                        success = ftp.CloseHandle(handle);
                        if (!success)
                            return CreateErrorMessage("13");

                    }

                    ftp.Disconnect();

                    return CreateSuccesMessage();
                }
                else
                {
                    return CreateErrorMessage("14");
                }
            }
            catch (Exception oException)
            {
                if (oException.Message.Length > 245)
                    return CreateErrorMessage(oException.Message.Substring(0, 245));
                return CreateErrorMessage(oException.Message);
            }

        }
        
        /// <summary>
        /// Works like GetAllFilesFromSFTP_NET, but downloads only entries whose name contains
        /// filter as a case-sensitive substring. For example, the filter ".xml" matches "a.xml" and
        /// "a.xml.bak" but not "A.XML". An empty or null filter returns "19" before any connection
        /// is made.
        /// </summary>
        public XmlDocument GetFilesFromSFTPWithFilter_NET(XmlDocument xmlKey, string userName, string password, string saveLocation, string filter)
        {
            if (xmlKey == null)
                return CreateErrorMessage_NET("22");

            string privateKey = GetPrivateKeyFromXml(xmlKey);

            if (string.IsNullOrEmpty(privateKey))
                return CreateErrorMessage_NET("24");

            try
            {
                if (!string.IsNullOrEmpty(chilkatKey))
                {
                    // This check sits inside the unlock-code branch, so a missing unlock code
                    // reports "14" even when filter is also empty.
                    if (string.IsNullOrEmpty(filter))
                        return CreateErrorMessage_NET("19");

                    SFtp ftp = new SFtp();

                    bool success;
                    string handle;
                    success = ftp.UnlockComponent(chilkatKey);
                    if (!success)
                        return CreateErrorMessage_NET("4");

                    ftp.ConnectTimeoutMs = 15000;
                    ftp.IdleTimeoutMs = 30000;

                    // Connect to the desired SFTP server.
                    success = ftp.Connect(sftpHost, port);
                    if (!success)
                        return CreateErrorMessage_NET("5");

                    // Authenticate with an SSH private key.
                    SshKey sshKey = new SshKey();

                    if (string.IsNullOrEmpty(privateKey))
                        return CreateErrorMessage_NET("6");

                    sshKey.Password = password;
                    success = sshKey.FromOpenSshPrivateKey(privateKey);
                    if (!success)
                        return CreateErrorMessage_NET("7");

                    success = ftp.AuthenticatePk(userName, sshKey);
                    if (!success)
                        return CreateErrorMessage_NET("8");

                    // After authenticating, the SFTP subsystem must be initialized:
                    success = ftp.InitializeSftp();
                    if (!success)
                        return CreateErrorMessage_NET("9");

                    handle = ftp.OpenDir("out");
                    if (handle == null)
                        return CreateErrorMessage_NET("17");

                    // Open the file dir list and download...
                    var dirListing = ftp.ReadDir(handle);
                    if (dirListing == null)
                        return CreateErrorMessage_NET("15");

                    for (int i = 0, n = dirListing.NumFilesAndDirs; i < n; i++)
                    {
                        var fInfo = new SFtpFile();
                        fInfo = dirListing.GetFileObject(i);

                        // String.Contains compares ordinally and case-sensitively. Matching
                        // entries still pass through IsPlainFileName before anything is opened.
                        if (fInfo.Filename.Contains(filter))
                        {
                            /**
                             * Open file for reading.
                             * Specify the remote filepath. It must be specified with forward slashes.
                             * If the file does not exist or is otherwise inaccessible, then Null is returned.
                             */
                            if (!IsPlainFileName(fInfo.Filename))
                                continue;

                            // The remote path comes from the listing's original path, for example
                            // "out" + "/" + "a.xml".
                            handle = ftp.OpenFile(dirListing.OriginalPath + "/" + fInfo.Filename, "readOnly", "openExisting");
                            if (handle == null)
                                return CreateErrorMessage_NET("11");

                            // Download the file
                            var localFilePath = saveLocation + fInfo.Filename;
                            success = ftp.DownloadFile(handle, localFilePath);
                            if (!success)
                                return CreateErrorMessage_NET("18");

                            // Close the file and we're done.
                            success = ftp.CloseHandle(handle);
                            if (!success)
                                return CreateErrorMessage_NET("13");
                        }
                    }

                    ftp.Disconnect();

                    return CreateSuccesMessage_NET();
                }
                else
                {
                    return CreateErrorMessage_NET("14");
                }
            }
            catch (Exception oException)
            {
                return CreateErrorMessage_NET(oException.Message);
            }

        }

        /// <summary>
        /// MSXML twin of GetFilesFromSFTPWithFilter_NET, with the same substring match and the same
        /// codes "19" and "14".
        /// </summary>
        public DOMDocument30 GetFilesFromSFTPWithFilter(DOMDocument30 xmlKey, string userName, string password, string saveLocation, string filter)
        {
            try
            {
                if (xmlKey == null)
                    return CreateErrorMessage("22");

                string privateKey = GetPrivateKeyFromXml(xmlKey);

                if (string.IsNullOrEmpty(privateKey))
                    return CreateErrorMessage("24");

                if (!string.IsNullOrEmpty(chilkatKey))
                {
                    if (string.IsNullOrEmpty(filter))
                        return CreateErrorMessage("19");

                    SFtp ftp = new SFtp();

                    bool success;
                    string handle;
                    success = ftp.UnlockComponent(chilkatKey);
                    if (!success)
                        return CreateErrorMessage("4");

                    ftp.ConnectTimeoutMs = 15000;
                    ftp.IdleTimeoutMs = 30000;

                    // Connect to the desired SFTP server.
                    success = ftp.Connect(sftpHost, port);
                    if (!success)
                        return CreateErrorMessage("5");

                    // Authenticate with an SSH private key.
                    SshKey sshKey = new SshKey();

                    sshKey.Password = password;
                    success = sshKey.FromOpenSshPrivateKey(privateKey);
                    if (!success)
                        return CreateErrorMessage("7");

                    success = ftp.AuthenticatePk(userName, sshKey);
                    if (!success)
                        return CreateErrorMessage("8");

                    // After authenticating, the SFTP subsystem must be initialized:
                    success = ftp.InitializeSftp();
                    if (!success)
                        return CreateErrorMessage("9");

                    handle = ftp.OpenDir("out");
                    if (handle == null)
                        return CreateErrorMessage("17");

                    // Open the file dir list and download...
                    var dirListing = ftp.ReadDir(handle);
                    if (dirListing == null)
                        return CreateErrorMessage("15");

                    for (int i = 0, n = dirListing.NumFilesAndDirs; i < n; i++)
                    {
                        var fInfo = new SFtpFile();
                        fInfo = dirListing.GetFileObject(i);

                        // Only names containing filter go on. For example, ".." matches a filter
                        // of "." but is then skipped by IsPlainFileName.
                        if (fInfo.Filename.Contains(filter))
                        {
                            /**
                             * Open file for reading.
                             * Specify the remote filepath. It must be specified with forward slashes.
                             * If the file does not exist or is otherwise inaccessible, then Null is returned.
                             */
                            if (!IsPlainFileName(fInfo.Filename))
                                continue;

                            handle = ftp.OpenFile(dirListing.OriginalPath + "/" + fInfo.Filename, "readOnly", "openExisting");
                            if (handle == null)
                                return CreateErrorMessage("11");

                            // Download the file
                            var localFilePath = saveLocation + fInfo.Filename;
                            success = ftp.DownloadFile(handle, localFilePath);
                            if (!success)
                                return CreateErrorMessage("18");

                            // Close the file and we're done.
                            success = ftp.CloseHandle(handle);
                            if (!success)
                                return CreateErrorMessage("13");
                        }
                    }

                    ftp.Disconnect();

                    return CreateSuccesMessage();
                }
                else
                {
                    return CreateErrorMessage("14");
                }
            }
            catch (Exception oException)
            {
                if (oException.Message.Length > 245)
                    return CreateErrorMessage(oException.Message.Substring(0, 245));
                return CreateErrorMessage(oException.Message);
            }

        }

        public XmlDocument GetFilesWithFilterFromSFTPXML_NET(XmlDocument xmlKey, string userName, string password, string filter)
        {
            if (xmlKey == null)
                return CreateErrorMessage_NET("22");

            string privateKey = GetPrivateKeyFromXml(xmlKey);

            if (string.IsNullOrEmpty(privateKey))
                return CreateErrorMessage_NET("24");

            // Maps each matched remote file name to the XML text that is later placed inside its
            // <content> element.
            var xmlList = new Dictionary<string,string>();

            try
            {
                if (!string.IsNullOrEmpty(chilkatKey))
                {
                    SFtp ftp = new SFtp();
                    // Split runs before any connection, so a null filter throws here and comes
                    // back as an <error> with the exception message.
                    var filters = filter.Split('|');

                    bool success;
                    string handle;
                    success = ftp.UnlockComponent(chilkatKey);
                    if (!success)
                        return CreateErrorMessage_NET("4");

                    ftp.ConnectTimeoutMs = 15000;
                    ftp.IdleTimeoutMs = 30000;

                    // Connect to the desired SFTP server.
                    success = ftp.Connect(sftpHost, port);
                    if (!success)
                        return CreateErrorMessage_NET("5");

                    // Authenticate with an SSH private key.
                    SshKey sshKey = new SshKey();

                    if (string.IsNullOrEmpty(privateKey))
                        return CreateErrorMessage_NET("6");

                    sshKey.Password = password;
                    success = sshKey.FromOpenSshPrivateKey(privateKey);
                    if (!success)
                        return CreateErrorMessage_NET("7");

                    success = ftp.AuthenticatePk(userName, sshKey);
                    if (!success)
                        return CreateErrorMessage_NET("8");

                    // After authenticating, the SFTP subsystem must be initialized:
                    success = ftp.InitializeSftp();
                    if (!success)
                        return CreateErrorMessage_NET("9");

                    handle = ftp.OpenDir("out");
                    if (handle == null)
                        return CreateErrorMessage_NET("17");

                    // Open the file dir list and download...
                    var dirListing = ftp.ReadDir(handle);
                    if (dirListing == null)
                        return CreateErrorMessage_NET("15");

                    for (int i = 0, n = dirListing.NumFilesAndDirs; i < n; i++)
                    {
                        var fInfo = new SFtpFile();
                        fInfo = dirListing.GetFileObject(i);

                        // Names are matched without IsPlainFileName, because here the name is used
                        // only for the remote path and as the result key.
                        if (filters.Any(x => fInfo.Filename.Contains(x)))
                        {
                            /**
                             * Open file for reading.
                             * Specify the remote filepath. It must be specified with forward slashes.
                             * If the file does not exist or is otherwise inaccessible, then Null is returned.
                             */
                            handle = ftp.OpenFile(dirListing.OriginalPath + "/" + fInfo.Filename, "readOnly", "openExisting");
                            if (handle == null)
                                return CreateErrorMessage_NET("11");

                            MemoryStream ms = new MemoryStream();
                            // GetFileSize32 returns the file size as a 32-bit value; the final
                            // true tells it the first argument is a handle, not a path. That size
                            // is the chunk length, so each ReadFileBytes call asks for up to the
                            // whole file, and the loop keeps reading until Eof reports the end.
                            int chunk = ftp.GetFileSize32(handle, false, true);
                            while (!ftp.Eof(handle))
                            {
                                byte[] strip = ftp.ReadFileBytes(handle, chunk);
                                // Empty reads are skipped instead of being written to the buffer.
                                if (strip.Length > 0)
                                    ms.Write(strip, 0, strip.Length);
                            }
                            ms.Flush();
                            // The stream is rewound so that XmlDocument.Load reads from the first
                            // byte.
                            ms.Seek(0, System.IO.SeekOrigin.Begin);

                            // Close the file and we're done.
                            success = ftp.CloseHandle(handle);
                            // The remote handle is closed before parsing, so a parse failure below
                            // never leaves it open.
                            if (!success)
                                return CreateErrorMessage_NET("13");

                            try
                            {
                                var file = new XmlDocument();
                                // A null XmlResolver stops the parser from fetching external DTDs
                                // or entities referenced by the downloaded file.
                                file.XmlResolver = null;
                                file.Load(ms);

                                ms.Close();
                                ms.Dispose();

                                // Stores the root element's OuterXml, which drops any XML
                                // declaration but keeps the root itself, for example
                                // "<order><id>5</id></order>".
                                xmlList.Add(fInfo.Filename, file.DocumentElement.OuterXml);
                            }
                            catch (Exception e)
                            {
                                // The error document's root OuterXml, "<error>message</error>",
                                // takes the place of the file content, so a bad file is reported
                                // under its own name.
                                xmlList.Add(fInfo.Filename, CreateErrorMessage_NET(e.Message).DocumentElement.OuterXml);
                            }
                        }
                    }

                    ftp.Disconnect();

                    return CreateFullFileDocument_NET(xmlList);
                }
                else
                {
                    return CreateErrorMessage_NET("14");
                }
            }
            catch (Exception oException)
            {
                return CreateErrorMessage_NET(oException.Message);
            }

        }

        public XmlDocument GetFilesWithFilterFromSFTPXMLBase64_NET(XmlDocument xmlKey, string userName, string password, string filter)
        {
            if (xmlKey == null)
                return CreateErrorMessage_NET("22");

            string privateKey = GetPrivateKeyFromXml(xmlKey);

            if (string.IsNullOrEmpty(privateKey))
                return CreateErrorMessage_NET("24");

            var xmlList = new Dictionary<string, string>();

            try
            {
                if (!string.IsNullOrEmpty(chilkatKey))
                {
                    SFtp ftp = new SFtp();
                    var filters = filter.Split('|');

                    bool success;
                    string handle;
                    success = ftp.UnlockComponent(chilkatKey);
                    if (!success)
                        return CreateErrorMessage_NET("4");

                    ftp.ConnectTimeoutMs = 15000;
                    ftp.IdleTimeoutMs = 30000;

                    // Connect to the desired SFTP server.
                    success = ftp.Connect(sftpHost, port);
                    if (!success)
                        return CreateErrorMessage_NET("5");

                    // Authenticate with an SSH private key.
                    SshKey sshKey = new SshKey();

                    if (string.IsNullOrEmpty(privateKey))
                        return CreateErrorMessage_NET("6");

                    sshKey.Password = password;
                    success = sshKey.FromOpenSshPrivateKey(privateKey);
                    if (!success)
                        return CreateErrorMessage_NET("7");

                    success = ftp.AuthenticatePk(userName, sshKey);
                    if (!success)
                        return CreateErrorMessage_NET("8");

                    // After authenticating, the SFTP subsystem must be initialized:
                    success = ftp.InitializeSftp();
                    if (!success)
                        return CreateErrorMessage_NET("9");

                    handle = ftp.OpenDir("out");
                    if (handle == null)
                        return CreateErrorMessage_NET("17");

                    // Open the file dir list and download...
                    var dirListing = ftp.ReadDir(handle);
                    if (dirListing == null)
                        return CreateErrorMessage_NET("15");

                    for (int i = 0, n = dirListing.NumFilesAndDirs; i < n; i++)
                    {
                        var fInfo = new SFtpFile();
                        fInfo = dirListing.GetFileObject(i);

                        // Same any-of-substrings match as in the parsed variant, so '|' separates
                        // alternatives here too.
                        if (filters.Any(x => fInfo.Filename.Contains(x)))
                        {
                            /**
                             * Open file for reading.
                             * Specify the remote filepath. It must be specified with forward slashes.
                             * If the file does not exist or is otherwise inaccessible, then Null is returned.
                             */
                            handle = ftp.OpenFile(dirListing.OriginalPath + "/" + fInfo.Filename, "readOnly", "openExisting");
                            if (handle == null)
                                return CreateErrorMessage_NET("11");

                            MemoryStream ms = new MemoryStream();
                            int chunk = ftp.GetFileSize32(handle, false, true);
                            while (!ftp.Eof(handle))
                            {
                                byte[] strip = ftp.ReadFileBytes(handle, chunk);
                                if (strip.Length > 0)
                                    ms.Write(strip, 0, strip.Length);
                            }
                            ms.Flush();
                            ms.Seek(0, System.IO.SeekOrigin.Begin);

                            // Close the file and we're done.
                            success = ftp.CloseHandle(handle);
                            if (!success)
                                return CreateErrorMessage_NET("13");

                            try
                            {
                                // ToArray copies the whole buffer, regardless of the stream
                                // position set above. Base64 grows the size by a third: 300 bytes
                                // become 400 characters.
                                var data = Convert.ToBase64String(ms.ToArray());

                                xmlList.Add(fInfo.Filename, data);

                                ms.Close();
                                ms.Dispose();
                            }
                            catch (Exception e)
                            {
                                // The error text stored here is the error document's InnerXml,
                                // declaration included. The result builder writes it as element
                                // text, so it appears escaped, not as markup.
                                xmlList.Add(fInfo.Filename, CreateErrorMessage_NET(e.Message).InnerXml);
                            }
                        }
                    }

                    ftp.Disconnect();

                    return CreateFullFileDocumentBase64_NET(xmlList);
                }
                else
                {
                    return CreateErrorMessage_NET("14");
                }
            }
            catch (Exception oException)
            {
                return CreateErrorMessage_NET(oException.Message);
            }

        }

        /// <summary>
        /// MSXML version of GetFilesWithFilterFromSFTPXML_NET. It stores each parsed file's whole
        /// InnerXml, and CreateFullFileDocument later parses it again and keeps only the children
        /// of the root. A file "&lt;order&gt;&lt;id&gt;5&lt;/id&gt;&lt;/order&gt;" therefore ends
        /// up as &lt;content&gt;&lt;id&gt;5&lt;/id&gt;&lt;/content&gt;, without the &lt;order&gt;
        /// wrapper that the _NET variant keeps. The codes "22" and "24" are returned before the
        /// try.
        /// </summary>
        public DOMDocument30 GetFilesWithFilterFromSFTPXML(DOMDocument30 xmlKey, string userName, string password, string filter)
        {
            if (xmlKey == null)
                return CreateErrorMessage("22");

            string privateKey = GetPrivateKeyFromXml(xmlKey);

            if (string.IsNullOrEmpty(privateKey))
                return CreateErrorMessage("24");

            var xmlList = new Dictionary<string, string>();

            try
            {
                if (!string.IsNullOrEmpty(chilkatKey))
                {
                    SFtp ftp = new SFtp();
                    var filters = filter.Split('|');

                    bool success;
                    string handle;
                    success = ftp.UnlockComponent(chilkatKey);
                    if (!success)
                        return CreateErrorMessage("4");

                    ftp.ConnectTimeoutMs = 15000;
                    ftp.IdleTimeoutMs = 30000;

                    // Connect to the desired SFTP server.
                    success = ftp.Connect(sftpHost, port);
                    if (!success)
                        return CreateErrorMessage("5");

                    // Authenticate with an SSH private key.
                    SshKey sshKey = new SshKey();

                    if (string.IsNullOrEmpty(privateKey))
                        return CreateErrorMessage("6");

                    sshKey.Password = password;
                    success = sshKey.FromOpenSshPrivateKey(privateKey);
                    if (!success)
                        return CreateErrorMessage("7");

                    success = ftp.AuthenticatePk(userName, sshKey);
                    if (!success)
                        return CreateErrorMessage("8");

                    // After authenticating, the SFTP subsystem must be initialized:
                    success = ftp.InitializeSftp();
                    if (!success)
                        return CreateErrorMessage("9");

                    handle = ftp.OpenDir("out");
                    if (handle == null)
                        return CreateErrorMessage("17");

                    // Open the file dir list and download...
                    var dirListing = ftp.ReadDir(handle);
                    if (dirListing == null)
                        return CreateErrorMessage("15");

                    for (int i = 0, n = dirListing.NumFilesAndDirs; i < n; i++)
                    {
                        var fInfo = new SFtpFile();
                        fInfo = dirListing.GetFileObject(i);

                        if (filters.Any(x => fInfo.Filename.Contains(x)))
                        {
                            /**
                             * Open file for reading.
                             * Specify the remote filepath. It must be specified with forward slashes.
                             * If the file does not exist or is otherwise inaccessible, then Null is returned.
                             */
                            handle = ftp.OpenFile(dirListing.OriginalPath + "/" + fInfo.Filename, "readOnly", "openExisting");
                            if (handle == null)
                                return CreateErrorMessage("11");

                            MemoryStream ms = new MemoryStream();
                            int chunk = ftp.GetFileSize32(handle, false, true);
                            while (!ftp.Eof(handle))
                            {
                                byte[] strip = ftp.ReadFileBytes(handle, chunk);
                                if (strip.Length > 0)
                                    ms.Write(strip, 0, strip.Length);
                            }
                            ms.Flush();
                            ms.Seek(0, System.IO.SeekOrigin.Begin);

                            // Close the file and we're done.
                            success = ftp.CloseHandle(handle);
                            if (!success)
                                return CreateErrorMessage("13");

                            try
                            {
                                var file = new XmlDocument();
                                file.XmlResolver = null;
                                file.Load(ms);

                                ms.Close();
                                ms.Dispose();

                                // A document's InnerXml includes any XML declaration.
                                // CreateFullFileDocumentXmlDoc parses this text again with
                                // LoadXml, which accepts the declaration.
                                xmlList.Add(fInfo.Filename, file.InnerXml);
                            }
                            catch (Exception e)
                            {
                                // After a parse failure, the stored text is an error document.
                                // When it is parsed again, only the root's inner XML, which is the
                                // escaped message text, lands in <content>.
                                xmlList.Add(fInfo.Filename, CreateErrorMessage_NET(e.Message).InnerXml);
                            }
                        }
                    }

                    ftp.Disconnect();

                    return CreateFullFileDocument(xmlList);
                }
                else
                {
                    return CreateErrorMessage("14");
                }
            }
            catch (Exception oException)
            {
                return CreateErrorMessage(oException.Message);
            }

        }

        /// <summary>
        /// Downloads one named file from "out" into memory, parses it, and returns the parsed
        /// document itself rather than a &lt;success&gt; wrapper. Callers must tell a result from
        /// an &lt;error&gt; document by its root element. The listing is read only for its
        /// directory path, and fileName is not looked up in it, so a missing file shows up as "11"
        /// when it is opened.
        /// </summary>
        public XmlDocument GetSpecificFileFromSFTPXML_NET(XmlDocument xmlKey, string userName, string password, string fileName)
        {
            if (xmlKey == null)
                return CreateErrorMessage_NET("22");

            string privateKey = GetPrivateKeyFromXml(xmlKey);

            if (string.IsNullOrEmpty(privateKey))
                return CreateErrorMessage_NET("24");

            try
            {
                if (!string.IsNullOrEmpty(chilkatKey))
                {
                    SFtp ftp = new SFtp();

                    bool success;
                    string handle;
                    success = ftp.UnlockComponent(chilkatKey);
                    if (!success)
                        return CreateErrorMessage_NET("4");

                    ftp.ConnectTimeoutMs = 15000;
                    ftp.IdleTimeoutMs = 30000;

                    // Connect to the desired SFTP server.
                    success = ftp.Connect(sftpHost, port);
                    if (!success)
                        return CreateErrorMessage_NET("5");

                    // Authenticate with an SSH private key.
                    SshKey sshKey = new SshKey();

                    if (string.IsNullOrEmpty(privateKey))
                        return CreateErrorMessage_NET("6");

                    sshKey.Password = password;
                    success = sshKey.FromOpenSshPrivateKey(privateKey);
                    if (!success)
                        return CreateErrorMessage_NET("7");

                    success = ftp.AuthenticatePk(userName, sshKey);
                    if (!success)
                        return CreateErrorMessage_NET("8");

                    // After authenticating, the SFTP subsystem must be initialized:
                    success = ftp.InitializeSftp();
                    if (!success)
                        return CreateErrorMessage_NET("9");

                    handle = ftp.OpenDir("out");
                    if (handle == null)
                        return CreateErrorMessage_NET("17");

                    // Open the file dir list and download...
                    var dirListing = ftp.ReadDir(handle);
                    // The listing is not searched; only its OriginalPath is used to build the
                    // file's remote path.
                    if (dirListing == null)
                        return CreateErrorMessage_NET("15");

                    /**
                    * Open the remote file for reading.
                    * Specify the remote filepath. It must be specified
                    * with forward slashes.  The filepath need not be
                    * in the domain's root directory.
                    * If the file does not exist or is otherwise inaccessible, the handle will be null.
                    */
                    handle = ftp.OpenFile(dirListing.OriginalPath + "/" + fileName, "readOnly", "openExisting");
                    if (handle == null)
                        return CreateErrorMessage_NET("11");

                    MemoryStream ms = new MemoryStream();
                    // The file size serves as the read length, and reading repeats until Eof.
                    int chunk = ftp.GetFileSize32(handle, false, true);
                    while (!ftp.Eof(handle))
                    {
                        byte[] strip = ftp.ReadFileBytes(handle, chunk);
                        if (strip.Length > 0)
                            ms.Write(strip, 0, strip.Length);
                    }
                    ms.Flush();
                    ms.Seek(0, System.IO.SeekOrigin.Begin);

                    // Close the file and we're done.
                    success = ftp.CloseHandle(handle);
                    if (!success)
                        return CreateErrorMessage_NET("13");

                    var xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;
                    // Malformed XML throws XmlException here, and the catch returns it as an
                    // <error> with its message.
                    xmlDoc.Load(ms);

                    ms.Close();
                    ms.Dispose();

                    ftp.Disconnect();

                    // The returned document is the downloaded file as parsed, so its root is
                    // whatever element the file contains.
                    return xmlDoc;
                }
                else
                {
                    return CreateErrorMessage_NET("14");
                }
            }
            catch (Exception oException)
            {
                return CreateErrorMessage_NET(oException.Message);
            }

        }

        /// <summary>
        /// MSXML variant of GetSpecificFileFromSFTPXML_NET. The bytes are decoded to text and
        /// loaded with loadXML, and the resulting DOMDocument30 is returned. A parse failure
        /// returns the parser's reason text, truncated to 245 characters.
        /// </summary>
        public DOMDocument30 GetSpecificFileFromSFTPXML(DOMDocument30 xmlKey, string userName, string password, string fileName)
        {
            try
            {
                if (xmlKey == null)
                    return CreateErrorMessage("22");

                string privateKey = GetPrivateKeyFromXml(xmlKey);

                if (string.IsNullOrEmpty(privateKey))
                    return CreateErrorMessage("24");

                if (!string.IsNullOrEmpty(chilkatKey))
                {
                    SFtp ftp = new SFtp();

                    bool success;
                    string handle;
                    success = ftp.UnlockComponent(chilkatKey);
                    if (!success)
                        return CreateErrorMessage("4");

                    ftp.ConnectTimeoutMs = 15000;
                    ftp.IdleTimeoutMs = 30000;

                    // Connect to the desired SFTP server.
                    success = ftp.Connect(sftpHost, port);
                    if (!success)
                        return CreateErrorMessage("5");

                    // Authenticate with an SSH private key.
                    SshKey sshKey = new SshKey();

                    sshKey.Password = password;
                    success = sshKey.FromOpenSshPrivateKey(privateKey);
                    if (!success)
                        return CreateErrorMessage("7");

                    success = ftp.AuthenticatePk(userName, sshKey);
                    if (!success)
                        return CreateErrorMessage("8");

                    // After authenticating, the SFTP subsystem must be initialized:
                    success = ftp.InitializeSftp();
                    if (!success)
                        return CreateErrorMessage("9");

                    handle = ftp.OpenDir("out");
                    if (handle == null)
                        return CreateErrorMessage("17");

                    // Open the file dir list and download...
                    var dirListing = ftp.ReadDir(handle);
                    if (dirListing == null)
                        return CreateErrorMessage("15");

                    /**
                    * Open the remote file for reading.
                    * Specify the remote filepath. It must be specified
                    * with forward slashes.  The filepath need not be
                    * in the domain's root directory.
                    * If the file does not exist or is otherwise inaccessible, the handle will be null.
                    */
                    handle = ftp.OpenFile(dirListing.OriginalPath + "/" + fileName, "readOnly", "openExisting");
                    if (handle == null)
                        return CreateErrorMessage("11");

                    MemoryStream ms = new MemoryStream();
                    int chunk = ftp.GetFileSize32(handle, false, true);
                    while (!ftp.Eof(handle))
                    {
                        byte[] strip = ftp.ReadFileBytes(handle, chunk);
                        if (strip.Length > 0)
                            ms.Write(strip, 0, strip.Length);
                    }
                    ms.Flush();
                    ms.Seek(0, System.IO.SeekOrigin.Begin);

                    // Close the file and we're done.
                    success = ftp.CloseHandle(handle);
                    if (!success)
                        return CreateErrorMessage("13");

                    // StreamReader decodes the bytes as UTF-8 unless a byte-order mark names
                    // another encoding.
                    StreamReader reader = new StreamReader(ms);
                    string text = reader.ReadToEnd();

                    DOMDocument30 xmlDoc = new DOMDocument30();
                    // With resolveExternals set to false, MSXML does not resolve external
                    // definitions or entities while loading.
                    xmlDoc.resolveExternals = false;
                    xmlDoc.appendChild(xmlDoc.createProcessingInstruction("xml", "version=\"1.0\" encoding=\"UTF-8\""));
                    // loadXML reports failure by returning false instead of throwing, so the
                    // reason has to be read from parseError.
                    if (!xmlDoc.loadXML(text))
                    {
                        if (xmlDoc.parseError.reason.Length > 245)
                            return CreateErrorMessage(xmlDoc.parseError.reason.Substring(0, 245));
                        return CreateErrorMessage(xmlDoc.parseError.reason);
                    }

                    reader.Close();
                    reader.Dispose();

                    ms.Close();
                    ms.Dispose();

                    ftp.Disconnect();

                    return xmlDoc;
                }
                else
                {
                    return CreateErrorMessage("14");
                }
            }
            catch (Exception oException)
            {
                if (oException.Message.Length > 245)
                    return CreateErrorMessage(oException.Message.Substring(0, 245));
                return CreateErrorMessage(oException.Message);
            }

        }

        /// <summary>
        /// Downloads one named file from "out" to saveLocation + fileName. As with the bulk
        /// downloads, saveLocation needs its trailing separator, for example D:\drop\ + a.xml.
        /// </summary>
        public XmlDocument GetSpecificFileFromSFTP_NET(XmlDocument xmlKey, string userName, string password, string fileName, string saveLocation)
        {
            if (xmlKey == null)
                return CreateErrorMessage_NET("22");

            string privateKey = GetPrivateKeyFromXml(xmlKey);

            if (string.IsNullOrEmpty(privateKey))
                return CreateErrorMessage_NET("24");

            try
            {
                if (!string.IsNullOrEmpty(chilkatKey))
                {
                    SFtp ftp = new SFtp();

                    bool success;
                    string handle;
                    success = ftp.UnlockComponent(chilkatKey);
                    if (!success)
                        return CreateErrorMessage_NET("4");

                    ftp.ConnectTimeoutMs = 15000;
                    ftp.IdleTimeoutMs = 30000;

                    // Connect to the desired SFTP server.
                    success = ftp.Connect(sftpHost, port);
                    if (!success)
                        return CreateErrorMessage_NET("5");

                    // Authenticate with an SSH private key.
                    SshKey sshKey = new SshKey();

                    if (string.IsNullOrEmpty(privateKey))
                        return CreateErrorMessage_NET("6");

                    sshKey.Password = password;
                    success = sshKey.FromOpenSshPrivateKey(privateKey);
                    if (!success)
                        return CreateErrorMessage_NET("7");

                    success = ftp.AuthenticatePk(userName, sshKey);
                    if (!success)
                        return CreateErrorMessage_NET("8");

                    // After authenticating, the SFTP subsystem must be initialized:
                    success = ftp.InitializeSftp();
                    if (!success)
                        return CreateErrorMessage_NET("9");

                    handle = ftp.OpenDir("out");
                    if (handle == null)
                        return CreateErrorMessage_NET("17");

                    // Open the file dir list and download...
                    var dirListing = ftp.ReadDir(handle);
                    if (dirListing == null)
                        return CreateErrorMessage_NET("15");

                    /**
                     * Open file for reading.
                     * Specify the remote filepath. It must be specified with forward slashes.
                     * If the file does not exist or is otherwise inaccessible, then Null is returned.
                     */
                    handle = ftp.OpenFile(dirListing.OriginalPath + "/" + fileName, "readOnly", "openExisting");
                    if (handle == null)
                        return CreateErrorMessage_NET("11");

                    // Download the file
                    var localFilePath = saveLocation + fileName;
                    // The same fileName forms both the remote and the local path; a failed
                    // transfer gives "18".
                    success = ftp.DownloadFile(handle, localFilePath);
                    if (!success)
                        return CreateErrorMessage_NET("18");

                    // Close the file and we're done.
                    success = ftp.CloseHandle(handle);
                    if (!success)
                        return CreateErrorMessage_NET("13");

                    ftp.Disconnect();

                    return CreateSuccesMessage_NET();
                }
                else
                {
                    return CreateErrorMessage_NET("14");
                }
            }
            catch (Exception oException)
            {
                return CreateErrorMessage_NET(oException.Message);
            }

        }

        /// <summary>
        /// MSXML twin of GetSpecificFileFromSFTP_NET, with identical paths and codes; it returns
        /// &lt;success/&gt; when the download completes.
        /// </summary>
        public DOMDocument30 GetSpecificFileFromSFTP(DOMDocument30 xmlKey, string userName, string password, string fileName, string saveLocation)
        {
            try
            {
                if (xmlKey == null)
                    return CreateErrorMessage("22");

                string privateKey = GetPrivateKeyFromXml(xmlKey);

                if (string.IsNullOrEmpty(privateKey))
                    return CreateErrorMessage("24");

                if (!string.IsNullOrEmpty(chilkatKey))
                {
                    SFtp ftp = new SFtp();

                    bool success;
                    string handle;
                    success = ftp.UnlockComponent(chilkatKey);
                    if (!success)
                        return CreateErrorMessage("4");

                    ftp.ConnectTimeoutMs = 15000;
                    ftp.IdleTimeoutMs = 30000;

                    // Connect to the desired SFTP server.
                    success = ftp.Connect(sftpHost, port);
                    if (!success)
                        return CreateErrorMessage("5");

                    // Authenticate with an SSH private key.
                    SshKey sshKey = new SshKey();

                    sshKey.Password = password;
                    success = sshKey.FromOpenSshPrivateKey(privateKey);
                    if (!success)
                        return CreateErrorMessage("7");

                    success = ftp.AuthenticatePk(userName, sshKey);
                    if (!success)
                        return CreateErrorMessage("8");

                    // After authenticating, the SFTP subsystem must be initialized:
                    success = ftp.InitializeSftp();
                    if (!success)
                        return CreateErrorMessage("9");

                    handle = ftp.OpenDir("out");
                    if (handle == null)
                        return CreateErrorMessage("17");

                    // Open the file dir list and download...
                    var dirListing = ftp.ReadDir(handle);
                    if (dirListing == null)
                        return CreateErrorMessage("15");

                    /**
                     * Open file for reading.
                     * Specify the remote filepath. It must be specified with forward slashes.
                     * If the file does not exist or is otherwise inaccessible, then Null is returned.
                     */
                    handle = ftp.OpenFile(dirListing.OriginalPath + "/" + fileName, "readOnly", "openExisting");
                    if (handle == null)
                        return CreateErrorMessage("11");

                    // Download the file
                    var localFilePath = saveLocation + fileName;
                    success = ftp.DownloadFile(handle, localFilePath);
                    if (!success)
                        return CreateErrorMessage("18");

                    // Close the file and we're done.
                    success = ftp.CloseHandle(handle);
                    if (!success)
                        return CreateErrorMessage("13");

                    ftp.Disconnect();

                    return CreateSuccesMessage();
                }
                else
                {
                    return CreateErrorMessage("14");
                }
            }
            catch (Exception oException)
            {
                if (oException.Message.Length > 245)
                    return CreateErrorMessage(oException.Message.Substring(0, 245));
                return CreateErrorMessage(oException.Message);
            }

        }

        #endregion

        #region SendMail and CreateKey
        /// <summary>
        /// Builds &lt;?xml version="1.0" encoding="utf-8"?&gt;&lt;success/&gt;, with message as
        /// text inside when it is non-empty. The callers here pass no message, so the element stays
        /// empty.
        /// </summary>
        private XmlDocument CreateSuccesMessage_NET(string message = "")
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            // DocumentElement is still null on a new document, so InsertBefore with a null
            // reference node appends the declaration as the first child. Each _NET builder uses
            // this pattern.
            XmlElement root = xmlDoc.DocumentElement;
            xmlDoc.InsertBefore(xmldecl, root);

            var succesRoot = xmlDoc.CreateElement("success");
            
            if (!string.IsNullOrEmpty(message))
            {
                XmlText text = xmlDoc.CreateTextNode(message);
                succesRoot.AppendChild(text);
            }

            xmlDoc.AppendChild(succesRoot);

            return xmlDoc;
        }

        /// <summary>
        /// Copies the &lt;privatekey&gt; and &lt;publickey&gt; elements of key into
        /// &lt;success&gt;&lt;key&gt;…&lt;/key&gt;&lt;/success&gt;. ImportNode with deep set to
        /// true copies each element and its text into this document, leaving key unchanged.
        /// </summary>
        private XmlDocument CreateSuccesKeyMessage_NET(XmlDocument key)
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement root = xmlDoc.DocumentElement;
            xmlDoc.InsertBefore(xmldecl, root);

            var succesRoot = xmlDoc.CreateElement("success");

            if (key != null)
            {
                var keyRoot = xmlDoc.CreateElement("key");
                // Index 0 takes the first matching element anywhere in the key document.
                var privateKey = key.GetElementsByTagName("privatekey")[0];
                var privateKeyNode = xmlDoc.ImportNode(privateKey, true);
                var publicKeyNode = key.GetElementsByTagName("publickey")[0];
                var publicKeyNode2 = xmlDoc.ImportNode(publicKeyNode, true);

                keyRoot.AppendChild(privateKeyNode);
                keyRoot.AppendChild(publicKeyNode2);

                succesRoot.AppendChild(keyRoot);
            }

            xmlDoc.AppendChild(succesRoot);

            return xmlDoc;
        }

        /// <summary>
        /// MSXML counterpart of CreateSuccesMessage_NET. Its declaration is a processing
        /// instruction named "xml" that carries only a version, so no encoding is declared.
        /// </summary>
        private DOMDocument30 CreateSuccesMessage(string message = "")
        {
            DOMDocument30 xmlDoc = new DOMDocument30();
            xmlDoc.appendChild(xmlDoc.createProcessingInstruction("xml", "version=\"1.0\""));
            var root = xmlDoc.createElement("success");
            
            if (!string.IsNullOrEmpty(message))
            {
                root.appendChild(xmlDoc.createTextNode(message));
            }

            xmlDoc.appendChild(root);
            return xmlDoc;
        }

        /// <summary>
        /// Builds &lt;error&gt;message&lt;/error&gt; under a utf-8 declaration. The message is
        /// either a numeric code such as "24" or an exception message, and either way it is stored
        /// as escaped text.
        /// </summary>
        private XmlDocument CreateErrorMessage_NET(string message)
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement root = xmlDoc.DocumentElement;
            xmlDoc.InsertBefore(xmldecl, root);

            var errorRoot = xmlDoc.CreateElement("error");
            XmlText text = xmlDoc.CreateTextNode(message);
            errorRoot.AppendChild(text);
            xmlDoc.AppendChild(errorRoot);

            return xmlDoc;
        }

        /// <summary>
        /// MSXML counterpart of CreateErrorMessage_NET. It stores the text as given, so callers
        /// that limit length shorten it to 245 characters before passing it in.
        /// </summary>
        private DOMDocument30 CreateErrorMessage(string message)
        {
            DOMDocument30 xmlDoc = new DOMDocument30();
            xmlDoc.appendChild(xmlDoc.createProcessingInstruction("xml", "version=\"1.0\""));
            var root = xmlDoc.createElement("error");
            root.appendChild(xmlDoc.createTextNode(message));
            xmlDoc.appendChild(root);
            return xmlDoc;
        }

        private XmlDocument CreateFileListDocument_NET(List<string> fileNames)
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement root = xmlDoc.DocumentElement;
            xmlDoc.InsertBefore(xmldecl, root);

            var succesRoot = xmlDoc.CreateElement("files");

            foreach(string fileName in fileNames)
            {
                var file = xmlDoc.CreateElement("file");
                XmlText text = xmlDoc.CreateTextNode(fileName);
                file.AppendChild(text);
                succesRoot.AppendChild(file);
            }

            xmlDoc.AppendChild(succesRoot);

            return xmlDoc;
        }

        /// <summary>
        /// MSXML counterpart of CreateFileListDocument_NET, with the same structure and order.
        /// </summary>
        private DOMDocument30 CreateFileListDocument(List<string> fileNames)
        {
            DOMDocument30 xmlDoc = new DOMDocument30();
            xmlDoc.appendChild(xmlDoc.createProcessingInstruction("xml", "version=\"1.0\""));
            var root = xmlDoc.createElement("files");

            foreach (string fileName in fileNames)
            {
                var file = xmlDoc.createElement("file");
                file.appendChild(xmlDoc.createTextNode(fileName));
                root.appendChild(file);
            }

            xmlDoc.appendChild(root);
            return xmlDoc;
        }

        private XmlDocument CreateFullFileDocument_NET(Dictionary<string,string> fileList)
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement root = xmlDoc.DocumentElement;
            xmlDoc.InsertBefore(xmldecl, root);

            var succesRoot = xmlDoc.CreateElement("files");

            foreach (var item in fileList)
            {
                var file = xmlDoc.CreateElement("file");
                XmlText text = xmlDoc.CreateTextNode(item.Key);
                file.AppendChild(text);
                
                var content = xmlDoc.CreateElement("content");
                // InnerXml parses item.Value as markup, so "<order/>" becomes a child element
                // rather than escaped text.
                content.InnerXml = item.Value;
                file.AppendChild(content);
                
                succesRoot.AppendChild(file);
            }

            xmlDoc.AppendChild(succesRoot);

            return xmlDoc;
        }

        private XmlDocument CreateFullFileDocumentBase64_NET(Dictionary<string, string> fileList)
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement root = xmlDoc.DocumentElement;
            xmlDoc.InsertBefore(xmldecl, root);

            var succesRoot = xmlDoc.CreateElement("files");

            foreach (var item in fileList)
            {
                var file = xmlDoc.CreateElement("file");

                var fileName = xmlDoc.CreateAttribute("filename");
                fileName.Value = item.Key;

                file.InnerText = item.Value;
                file.Attributes.Append(fileName);

                succesRoot.AppendChild(file);
            }

            xmlDoc.AppendChild(succesRoot);

            return xmlDoc;
        }

        /// <summary>
        /// Builds the &lt;files&gt; document with System.Xml, then carries it into MSXML by
        /// serializing it to text and calling loadXML.
        /// </summary>
        private DOMDocument30 CreateFullFileDocument(Dictionary<string, string> fileList)
        {
            var xml = new DOMDocument30();
            XmlDocument xmlDoc = CreateFullFileDocumentXmlDoc(fileList);

            xml.loadXML(xmlDoc.OuterXml);

            return xml;
        }

        /// <summary>
        /// Works like CreateFullFileDocument_NET, but each value is parsed as a full document and
        /// only the inner XML of its root goes into &lt;content&gt;.
        /// "&lt;order&gt;&lt;id&gt;5&lt;/id&gt;&lt;/order&gt;" gives
        /// &lt;content&gt;&lt;id&gt;5&lt;/id&gt;&lt;/content&gt;, and
        /// "&lt;error&gt;bad&lt;/error&gt;" gives &lt;content&gt;bad&lt;/content&gt;.
        /// </summary>
        private XmlDocument CreateFullFileDocumentXmlDoc(Dictionary<string, string> fileList)
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement root = xmlDoc.DocumentElement;
            xmlDoc.InsertBefore(xmldecl, root);

            var succesRoot = xmlDoc.CreateElement("files");

            foreach (var item in fileList)
            {
                var file = xmlDoc.CreateElement("file");
                XmlText text = xmlDoc.CreateTextNode(item.Key);
                file.AppendChild(text);

                var content = xmlDoc.CreateElement("content");

                var fileDoc = new XmlDocument();
                // External resources are not resolved while the stored text is parsed again.
                fileDoc.XmlResolver = null;
                fileDoc.LoadXml(item.Value);

                content.InnerXml = fileDoc.DocumentElement.InnerXml;

                file.AppendChild(content);

                succesRoot.AppendChild(file);
            }

            xmlDoc.AppendChild(succesRoot);

            return xmlDoc;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// True only for a non-empty name, other than "." or "..", that contains no character the
        /// platform forbids in file names; on Windows that set includes both slash kinds and ':'.
        /// "a.xml" passes, while "..", "" and "x/y" fail. The download loops use it to skip entries
        /// before building a local path.
        /// </summary>
        private static bool IsPlainFileName(string name)
        {
            return !string.IsNullOrEmpty(name)
                && name != "."
                && name != ".."
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// Returns the text of the first &lt;publickey&gt; element anywhere in the document, or an
        /// empty string when there is none; callers treat the empty string as missing.
        /// </summary>
        private string GetPublicKeyFromXml(XmlDocument key)
        {
            var publicNode = (XmlElement)key.GetElementsByTagName("publickey")[0];
            if (publicNode != null)
                return publicNode.InnerText;
            return string.Empty;                
        }

        /// <summary>
        /// Same lookup for the first &lt;privatekey&gt; element. Its text is the encrypted OpenSSH
        /// key that the SFTP methods decrypt with the caller's password.
        /// </summary>
        private string GetPrivateKeyFromXml(XmlDocument key)
        {
            var publicNode = (XmlElement)key.GetElementsByTagName("privatekey")[0];
            if (publicNode != null)
                return publicNode.InnerText;
            return string.Empty;
        }

        /// <summary>
        /// MSXML version, reading the element's text property. The compiler picks between the two
        /// overloads by the argument's static type.
        /// </summary>
        private string GetPublicKeyFromXml(DOMDocument30 key)
        {
            var publicNode = (IXMLDOMElement)key.getElementsByTagName("publickey")[0];
            if (publicNode != null)
                return publicNode.text;
            return string.Empty;
        }

        /// <summary>
        /// MSXML lookup of &lt;privatekey&gt;, used by every DOMDocument30 SFTP method.
        /// </summary>
        private string GetPrivateKeyFromXml(DOMDocument30 key)
        {
            var publicNode = (IXMLDOMElement)key.getElementsByTagName("privatekey")[0];
            if (publicNode != null)
                return publicNode.text;
            return string.Empty;
        }

        /// <summary>
        /// MSXML counterpart of CreateSuccesKeyMessage_NET. It appends the &lt;privatekey&gt; and
        /// &lt;publickey&gt; elements taken from key under &lt;success&gt;&lt;key&gt;, in that
        /// order.
        /// </summary>
        private DOMDocument30 CreateSuccesKeyMessage(DOMDocument30 key)
        {
            DOMDocument30 xmlDoc = new DOMDocument30();
            xmlDoc.appendChild(xmlDoc.createProcessingInstruction("xml", "version=\"1.0\""));
            var successRoot = xmlDoc.createElement("success");
            
            if (key != null)
            {
                var keyRoot = xmlDoc.createElement("key");
                var privateKey = (IXMLDOMElement)key.getElementsByTagName("privatekey")[0];
                keyRoot.appendChild(privateKey);
                var publicKey = (IXMLDOMElement)key.getElementsByTagName("publickey")[0];
                keyRoot.appendChild(publicKey);
                
                successRoot.appendChild(keyRoot);
            }

            xmlDoc.appendChild(successRoot);
            return xmlDoc;
        }
        #endregion
    }
}
