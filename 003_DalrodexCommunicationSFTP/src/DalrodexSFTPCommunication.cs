/*
 * Wraps the Chilkat SFTP client to upload, list and download files, and returns results as small
 * XML documents: a success or error element, a file list, or file contents as base64 text. The
 * transfer and listing methods first refuse the denied host, then call CreateDefaultSFTP to build,
 * unlock, connect, authenticate and initialise a new session, and work on one remote directory.
 * Constructor state sets how the session authenticates: a private key held in XML, then a key file
 * path, then the password. When PGP keys are supplied, uploads are signed and downloaded bytes go
 * through CheckPGPSigning before use. The suppress flag deletes remote files after download and
 * makes failed handle closes non-fatal.
 */
using Chilkat;
using Dalrodex.Communication.SFTP.Helpers;
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Dalrodex.Communication.SFTP
{
    /// <summary>
    /// Holds only the connection settings fixed at construction. No session is kept between calls,
    /// so every public transfer method opens its own connection through CreateDefaultSFTP and works
    /// on that one.
    /// </summary>
    public class DalrodexSFTPCommunication
    {
        #region Constructors

        /// <summary>
        /// Static and publicly writable, so a change here is seen by every instance.
        /// </summary>
        public static string publicKeyName = "public_openssh_DSA.pub";
        private readonly int _port;
        private readonly string _sftpHost;
        private readonly string _userName;
        private readonly string _password;
        /// <summary>
        /// Passed to UnlockComponent for every new session. UploadMultipleFilesToSFTP_NET also
        /// requires it to be non-empty before it connects.
        /// </summary>
        private const string _chillkatKey = "YOUR_CHILKAT_UNLOCK_CODE";
        /// <summary>
        /// Has two effects in the methods below. Downloads delete the remote file once it is
        /// copied. A failed CloseHandle no longer stops the operation.
        /// </summary>
        private readonly bool _suppress;

        // Denied communication Endpoint
        private readonly string deniedHost = "restricted-host.example";

        /// <summary>
        /// Readonly, but the constructor taking pgpKeys assigns it, and so do the constructors that
        /// chain to that one. It stays false for the overloads without pgpKeys, so both upload
        /// signing and download unsigning are off.
        /// </summary>
        private readonly bool pgpSigningActive = false;

        /// <summary>
        /// Milliseconds, copied to the client's ConnectTimeoutMs in CreateDefaultSFTP.
        /// </summary>
        private readonly int _sftpConnectionTimeoutMillis;

        /// <summary>
        /// Milliseconds, copied to the client's IdleTimeoutMs in CreateDefaultSFTP.
        /// </summary>
        private readonly int _sftpIdleTimeoutMillis;
        /// <summary>
        /// Path of an OpenSSH private key file. It is used only when it is non-empty and _xmlKey
        /// has no child nodes.
        /// </summary>
        private readonly string _keyLocation = String.Empty;

        /// <summary>
        /// Document whose first privatekey element holds an OpenSSH private key. When it has any
        /// child nodes it takes precedence over _keyLocation and over the password.
        /// </summary>
        private XmlDocument _xmlKey = null;
        /// <summary>
        /// Holds the PGP signing key and its password, read through PGPKeyHelper. Any non-null
        /// value switches signing on.
        /// </summary>
        private XmlDocument _pgpKeys = null;

        /// <summary>
        /// Sets the password-based settings that every other constructor also sets. Defaults are
        /// 15000 ms to connect and 30000 ms idle. In the key-based overloads the same password
        /// becomes the private key's passphrase.
        /// </summary>
        public DalrodexSFTPCommunication(int port, string host, string userName, string password, bool suppress, int connectionTimeout = 15000, int idleTimeout = 30000)
        {
            // The password is kept for password authentication and as the key passphrase.
            // CheckPGPSigning also uses it when unsigning.
            _port = port;
            _sftpHost = host;
            _userName = userName;
            _password = password;
            _suppress = suppress;
            _sftpConnectionTimeoutMillis = connectionTimeout;
            _sftpIdleTimeoutMillis = idleTimeout;
        }

        /// <summary>
        /// Chains to the base constructor, then sets the key file path, so CreateDefaultSFTP
        /// authenticates with that file rather than the password.
        /// </summary>
        public DalrodexSFTPCommunication(int port, string host, string userName, string password, string keyLocation, bool suppress, int connectionTimeout = 15000, int idleTimeout = 30000) : this(port, host, userName, password, suppress, connectionTimeout, idleTimeout)
        {
            // An empty or null path here falls back to password authentication, because
            // CreateDefaultSFTP checks the path with IsNullOrEmpty.
            _keyLocation = keyLocation;
        }

        /// <summary>
        /// Chains to the base constructor, then stores the XML key document, which
        /// CreateDefaultSFTP prefers over both the key file and the password.
        /// </summary>
        public DalrodexSFTPCommunication(int port, string host, string userName, string password, XmlDocument xmlKey, bool suppress, int connectionTimeout = 15000, int idleTimeout = 30000) : this(port, host, userName, password, suppress, connectionTimeout, idleTimeout)
        {
            _xmlKey = xmlKey;
        }

        /// <summary>
        /// Repeats the base constructor's assignments instead of chaining to it. It then stores
        /// pgpKeys and derives the signing flag from it, so a null pgpKeys leaves signing off.
        /// </summary>
        public DalrodexSFTPCommunication(int port, string host, string userName, string password, bool suppress, XmlDocument pgpKeys, int connectionTimeout = 15000, int idleTimeout = 30000)
        {
            _port = port;
            _sftpHost = host;
            _userName = userName;
            _password = password;
            _suppress = suppress;
            _sftpConnectionTimeoutMillis = connectionTimeout;
            _sftpIdleTimeoutMillis = idleTimeout;
            _pgpKeys = pgpKeys;

            // Must come after the _pgpKeys assignment above, because PGPSigningActive reads that
            // field. Evaluated earlier, it would always yield false.
            pgpSigningActive = PGPSigningActive();
        }

        /// <summary>
        /// Runs the PGP constructor first, so signing is decided before the key file path is
        /// stored.
        /// </summary>
        public DalrodexSFTPCommunication(int port, string host, string userName, string password, string keyLocation, bool suppress, XmlDocument pgpKeys, int connectionTimeout = 15000, int idleTimeout = 30000) : this(
            port,
            host,
            userName,
            password,
            suppress,
            pgpKeys,
            connectionTimeout,
            idleTimeout
        )
        {
            _keyLocation = keyLocation;
        }

        /// <summary>
        /// Runs the PGP constructor first, then stores the XML key document used for public key
        /// authentication.
        /// </summary>
        public DalrodexSFTPCommunication(int port, string host, string userName, string password, XmlDocument xmlKey, bool suppress, XmlDocument pgpKeys, int connectionTimeout = 15000, int idleTimeout = 30000) : this(
            port,
            host,
            userName,
            password,
            suppress,
            pgpKeys,
            connectionTimeout,
            idleTimeout
        )
        {
            _xmlKey = xmlKey;
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Uses none of the connection settings. It returns whatever XmlDocument GenerateKey builds
        /// from the given name and password, and disposes the helper once that call returns.
        /// </summary>
        public XmlDocument CreatePGPKeyPair(string userName, string password)
        {
            using (var PGPKeyHelper = new PGPKeyHelper())
            {
                return PGPKeyHelper.GenerateKey(userName, password);
            }
        }

        /**
        * Uploads multiple files to a SFTP server.
        * 
        * @param directory is the directory where the files are located.
        * @param sftpDirectory is the directory on the SFTP server where the files are to be uploaded to.
        * @return Returns a XML string with respons
        **/


        public XmlDocument UploadMultipleFilesToSFTP_NET(string directory, string sftpDirectory)
        {
            // Stops before any network work when the configured host equals the denied host name,
            // ignoring case. It also stops when the host equals one of the address strings that
            // name resolves to; see CheckForRestricted.
            if (CheckForRestricted(_sftpHost))
            {
                return CreateErrorMessage_NET("25");
            }

            var isSuccess = false;
            try
            {
                // The other methods skip this test; for them the unlock code matters only through
                // UnlockComponent inside CreateDefaultSFTP.
                if (!String.IsNullOrEmpty(_chillkatKey))
                {
                    Chilkat.SFtp sftp;
                    XmlDocument cDoc;

                    // A non-null cDoc means setup failed and sftp is null, so it must be returned
                    // before sftp is used.
                    sftp = CreateDefaultSFTP(out cDoc);
                    if (cDoc != null) return cDoc;

                    // Opening the remote directory acts as an existence check before any file is
                    // written. The handle variable is then reused for each file handle below.
                    var handle = sftp.OpenDir(sftpDirectory);

                    if (handle == null)
                    {
                        return CreateErrorMessage_NET("10");
                    }
                    // Only the top level of the local directory is uploaded, because GetFiles does
                    // not recurse. An empty directory skips the loop and ends in a success
                    // document.
                    var di = new DirectoryInfo(directory);
                    foreach (var file in di.GetFiles())
                    {
                        // An empty remote directory means the session's current directory, which
                        // RealPath(".", "") resolves to a full path.
                        if (string.IsNullOrEmpty(sftpDirectory))
                        {
                            var realPath = sftp.RealPath(".", "");
                            handle = sftp.OpenFile(realPath + "/" + file.Name, "writeOnly", "createTruncate");
                        }
                        else
                        {
                            // Tries the path as given first. If the server refuses it, the code
                            // retries with the path resolved from the current directory, for
                            // example "out" under "/home/u" becomes "/home/u/out".
                            handle = sftp.OpenFile(sftpDirectory + "/" + file.Name, "writeOnly", "createTruncate");
                            if (handle == null)
                            {
                                var realPath = sftp.RealPath(".", sftpDirectory);
                                handle = sftp.OpenFile(realPath + "/" + file.Name, "writeOnly", "createTruncate");
                            }
                        }

                        // Reached when both path forms failed, or when the current-directory form
                        // failed. The batch then stops, and files already uploaded stay on the
                        // server.
                        if (handle == null)
                        {
                            return CreateErrorMessage_NET("11");
                        }
                        // Streams the local file's whole content into the open remote handle. The
                        // mode "createTruncate" means an existing remote file of that name is
                        // overwritten.
                        isSuccess = sftp.UploadFile(handle, file.FullName);

                        if (!isSuccess)
                        {
                            return CreateErrorMessage_NET("12");
                        }

                        // A failed close ends the batch only when _suppress is false. With
                        // _suppress set, the loop moves on to the next file.
                        isSuccess = sftp.CloseHandle(handle);
                        if (!isSuccess && !_suppress)
                        {
                            return CreateErrorMessage_NET("13");
                        }
                    }

                    sftp.Disconnect();
                    return CreateSuccesMessage_NET();
                }
                return CreateErrorMessage_NET("14");
            }
            catch (Exception e)
            {
                // Exceptions become an error document carrying the exception message instead of
                // reaching the caller. A missing local directory, which makes GetFiles throw, is
                // one such case.
                return CreateErrorMessage_NET(e.Message);
            }
        }

        /**
         * Uploads a file to a SFTP server.
         * 
         * @param file is the full path of the file to upload.
         * @param sftpDirectory is the directory on the SFTP server where the file is to be uploaded to.
         * @return Returns a XML string with respons
         **/
        public XmlDocument UploadFileToSFTP_NET(string file, string sftpDirectory)
        {
            if (CheckForRestricted(_sftpHost))
            {
                return CreateErrorMessage_NET("25");
            }

            var isSuccess = false;
            try
            {

                Chilkat.SFtp sftp;
                XmlDocument cDoc;

                sftp = CreateDefaultSFTP(out cDoc);
                if (cDoc != null) return cDoc;

                var handle = sftp.OpenDir(sftpDirectory);

                if (handle == null)
                {
                    return CreateErrorMessage_NET("10");
                }
                // Keeps the text after the last backslash or slash, so "C:\data\a.xml" gives
                // "a.xml". With no separator, LastIndexOfAny returns -1 and the +1 keeps the whole
                // string.
                var fileName = file.Substring(file.LastIndexOfAny(new[] { '\\', '/' }) + 1);
                if (string.IsNullOrEmpty(sftpDirectory))
                {
                    var realPath = sftp.RealPath(".", "");
                    // Unlike the multi-file upload, paths here get a leading slash, so the
                    // directory "out" and the file "a.xml" are tried as "/out/a.xml".
                    handle = sftp.OpenFile("/" + realPath + "/" + fileName, "writeOnly", "createTruncate");
                }
                else
                {
                    handle = sftp.OpenFile("/" + sftpDirectory + "/" + fileName, "writeOnly", "createTruncate");
                    if (handle == null)
                    {
                        var realPath = sftp.RealPath(".", sftpDirectory);
                        handle = sftp.OpenFile("/" + realPath + "/" + fileName, "writeOnly", "createTruncate");
                    }
                }

                if (handle == null)
                {
                    return CreateErrorMessage_NET("11");
                }
                isSuccess = sftp.UploadFile(handle, file);

                if (!isSuccess)
                {
                    return CreateErrorMessage_NET("12");
                }

                // Mirrors the multi-file upload: with _suppress set, a failed close still leads to
                // the success document.
                isSuccess = sftp.CloseHandle(handle);
                if (!isSuccess && !_suppress)
                {
                    return CreateErrorMessage_NET("13");
                }
                sftp.Disconnect();
                return CreateSuccesMessage_NET();
            }
            catch (Exception e)
            {
                return CreateErrorMessage_NET(e.Message);
            }

        }

        /**
         * Gets all filenames from SFTP server.
         * 
         * @param sftpDirectory is the directory that will be checked for files.
         * @return Returns a XML string with respons
         **/
        public XmlDocument GetFileListFromSFTP_NET(string sftpDirectory)
        {
            if (CheckForRestricted(_sftpHost))
            {
                return CreateErrorMessage_NET("25");
            }

            var isSuccess = false;
            try
            {
                Chilkat.SFtp sftp;
                XmlDocument cDoc;

                sftp = CreateDefaultSFTP(out cDoc);
                if (cDoc != null)
                {
                    return cDoc;
                }             

                // The leading slash means an empty argument lists the server root, not the login
                // directory.
                var dirHandle = sftp.OpenDir("/" + sftpDirectory);

                if (dirHandle == null)
                {
                    return CreateErrorMessage_NET("17");
                }

                // Reads the directory's entries into one listing object; the later loop indexes
                // into it.
                var dirListing = sftp.ReadDir(dirHandle);

                if (dirListing == null)
                {
                    return CreateErrorMessage_NET("15");
                }

                // Counts subdirectories as well as files, and the loop below adds every entry's
                // name without the filtering that the download methods apply.
                var fileCount = dirListing.NumFilesAndDirs;

                var x = 0;

                var fileNames = new List<string>();
                while (x < fileCount)
                {
                    Chilkat.SFtpFile file = new Chilkat.SFtpFile();
                    file = dirListing.GetFileObject(x);
                    // Names are collected in listing order and appear in that order in the result
                    // document.
                    fileNames.Add(file.Filename);
                    x = x + 1;
                }
                // Unlike the upload paths, a failed close of the directory handle fails this call
                // whatever _suppress is set to.
                isSuccess = sftp.CloseHandle(dirHandle);
                if (!isSuccess)
                {
                    return CreateErrorMessage_NET("16");
                }
                sftp.Disconnect();
                // Produces a files root with one file element per name, and the name as its text.
                return CreateFileListDocument_NET(fileNames);
            }
            catch (Exception e)
            {
                return CreateErrorMessage_NET(e.Message);
            }

        }

        /**
         * Downloads all files in a given directory on a SFTP server.
         * 
         * @param saveLocation is the directory that we download the files to.
         * @param sftpDirectory is the directory that will be checked for files.
         * @return Returns a XML string with response
         **/
        public XmlDocument GetAllFilesFromSFTP_NET(string saveLocation, string sftpDirectory)
        {
            if (CheckForRestricted(_sftpHost))
            {
                return CreateErrorMessage_NET("25");
            }

            var isSuccess = false;
            try
            {
                Chilkat.SFtp sftp;
                XmlDocument cDoc;

                sftp = CreateDefaultSFTP(out cDoc);
                if (cDoc != null) return cDoc;

                // The leading slash makes the path absolute, so an empty sftpDirectory means the
                // server root here.
                var dirHandle = sftp.OpenDir("/" + sftpDirectory);

                if (dirHandle == null)
                {
                    return CreateErrorMessage_NET("17");
                }

                var dirListing = sftp.ReadDir(dirHandle);

                if (dirListing == null)
                {
                    return CreateErrorMessage_NET("15");
                }
                // Includes directories and any other non-file entries. The loop below decides
                // which entries are downloaded.
                int fileCount = dirListing.NumFilesAndDirs;

                int x = 0;
                while (x < fileCount)
                {
                    Chilkat.SFtpFile file = new Chilkat.SFtpFile();
                    file = dirListing.GetFileObject(x);

                    // Skips entries that are empty, "." or "..", or that hold a character invalid
                    // in a local file name. This keeps the joined local path a single name inside
                    // saveLocation.
                    if (!IsPlainFileName(file.Filename))
                    {
                        ++x;
                        continue;
                    }

                    var remotePath = string.Empty;
                    // Uses the path the server reported for the listing. remotePath follows
                    // whichever path opened, so a deletion under _suppress targets the same file
                    // that was read.
                    dirHandle = sftp.OpenFile(dirListing.OriginalPath + "/" + file.Filename, "readOnly", "openExisting");
                    remotePath = dirListing.OriginalPath + "/" + file.Filename;

                    // Retries with the caller's directory text when the reported path cannot be
                    // opened. If both fail, the whole call stops, and files already downloaded
                    // stay on disk.
                    if (dirHandle == null)
                    {
                        // Test if user has home access to directory.
                        dirHandle = sftp.OpenFile(sftpDirectory + "/" + file.Filename, "readOnly", "openExisting");
                        remotePath = sftpDirectory + "/" + file.Filename;
                        if (dirHandle == null)
                        {
                            return CreateErrorMessage_NET("11");
                        }
                    }

                    // Plain concatenation, so saveLocation needs its trailing separator: "C:\in\"
                    // plus "a.xml" gives "C:\in\a.xml", while "C:\in" would give "C:\ina.xml".
                    string filePath = saveLocation + file.Filename;

                    isSuccess = sftp.DownloadFile(dirHandle, filePath);
                    if (!isSuccess)
                    {
                        return CreateErrorMessage_NET("18");
                    }
                    // With _suppress set, the remote copy is removed right after a successful
                    // download and before its handle is closed. The RemoveFile result is not
                    // checked.
                    if (_suppress)
                    {
                        sftp.RemoveFile(remotePath);
                    }
                    isSuccess = sftp.CloseHandle(dirHandle);
                    // A failed close is ignored when _suppress is set, and the loop moves on.
                    if (!isSuccess && !_suppress)
                    {
                        return CreateErrorMessage_NET("13");
                    }
                    ++x;
                }

                sftp.Disconnect();
                return CreateSuccesMessage_NET();
            }
            catch (Exception e)
            {
                return CreateErrorMessage_NET(e.Message);
            }
        }

        /**
         * Downloads all files in a given directory on a SFTP server with a given filter.
         * 
         * @param saveLocation is the directory that we download the files to.
         * @param filter is a string used for filtering the files.
         * @param sftpDirectory is the directory that will be checked for files.
         * @return Returns a XML string with response
         **/
        public XmlDocument GetFilesFromSFTPWithFilter_NET(string saveLocation, string filter, string sftpDirectory, bool unzip = false)
        {
            if (CheckForRestricted(_sftpHost))
            {
                return CreateErrorMessage_NET("25");
            }

            var isSuccess = false;
            try
            {
                // Checked inside the try but before connecting, so an empty filter never opens a
                // session.
                if (string.IsNullOrEmpty(filter))
                {
                    return CreateErrorMessage_NET("19");
                }

                Chilkat.SFtp sftp;
                XmlDocument cDoc;

                sftp = CreateDefaultSFTP(out cDoc);
                if (cDoc != null) return cDoc;

                var dirHandle = sftp.OpenDir("/" + sftpDirectory);

                if (dirHandle == null)
                {
                    return CreateErrorMessage_NET("17");
                }

                var dirListing = sftp.ReadDir(dirHandle);

                if (dirListing == null)
                {
                    return CreateErrorMessage_NET("15");
                }

                int fileCount = dirListing.NumFilesAndDirs;

                // Turns a wildcard filter into a pattern, for example "*.xml" into ".*\.xml". See
                // BuildRegexFilter for how several asterisks combine.
                var matchFilter = BuildRegexFilter(filter);

                int x = 0;
                while (x < fileCount)
                {
                    Chilkat.SFtpFile file = new Chilkat.SFtpFile();
                    file = dirListing.GetFileObject(x);

                    // IsMatch alone would accept "a.xml.bak" for ".*\.xml", because the pattern is
                    // unanchored. Comparing the first match's value with the whole name rejects
                    // it, because that match is only "a.xml".
                    if (IsPlainFileName(file.Filename) && matchFilter.IsMatch(file.Filename) && matchFilter.Match(file.Filename).Value.Equals(file.Filename))
                    {
                        var remotePath = string.Empty;
                        dirHandle = sftp.OpenFile(dirListing.OriginalPath + "/" + file.Filename, "readOnly", "openExisting");
                        remotePath = dirListing.OriginalPath + "/" + file.Filename;
                        if (dirHandle == null)
                        {
                             // Test if user has home access to directory.
                            dirHandle = sftp.OpenFile(sftpDirectory + "/" + file.Filename, "readOnly", "openExisting");
                            remotePath = sftpDirectory + "/" + file.Filename;
                            if (dirHandle == null)
                            {
                                return CreateErrorMessage_NET("11");
                            }
                        }

                        // Joined by concatenation, as in GetAllFilesFromSFTP_NET, so saveLocation
                        // must end with a separator.
                        string filePath = saveLocation + file.Filename;

                        isSuccess = sftp.DownloadFile(dirHandle, filePath);
                        if (!isSuccess)
                        {
                            return CreateErrorMessage_NET("18");
                        }
                        if (_suppress)
                        {
                            sftp.RemoveFile(remotePath);
                        }
                        // The close result is kept while the archive is extracted and checked only
                        // afterwards, so extraction runs even when the close failed.
                        isSuccess = sftp.CloseHandle(dirHandle);

                        if (unzip)
                        {
                            // Extracts entries into saveLocation, skipping any that would land
                            // outside it, and then deletes the downloaded archive. Errors are
                            // thrown on to the catch below.
                            Unzip(filePath, saveLocation);
                        }

                        if (!isSuccess && !_suppress)
                        {
                            return CreateErrorMessage_NET("13");
                        }
                    }
                    ++x;
                }

                sftp.Disconnect();
                return CreateSuccesMessage_NET();
            }
            catch (Exception e)
            {
                return CreateErrorMessage_NET(e.Message);
            }
        }

        /**
         * Downloads a file with a given filename from a given directory on a SFTP server.
         * 
         * @param fileName is the file that are beeing downloaded.
         * @param saveLocation is the directory that we download the file to.
         * @param sftpDirectory is the directory that will be checked for the file.
         * @return Returns a XML string with response
         **/
        public XmlDocument GetSpecificFileFromSFTP_NET(string fileName, string saveLocation, string sftpDirectory)
        {
            if (CheckForRestricted(_sftpHost))
            {
                return CreateErrorMessage_NET("25");
            }

            var isSuccess = false;
            try
            {
                Chilkat.SFtp sftp;
                XmlDocument cDoc;

                sftp = CreateDefaultSFTP(out cDoc);
                if (cDoc != null) return cDoc;

                // The directory is passed as given here, without the leading slash that the
                // listing-based download methods add.
                var dirHandle = sftp.OpenDir(sftpDirectory);

                if (dirHandle == null)
                {
                    return CreateErrorMessage_NET("17");
                }

                // The listing supplies only OriginalPath for building the file's full path. The
                // code never checks that fileName appears in it.
                var dirListing = sftp.ReadDir(dirHandle);

                if (dirListing == null)
                {
                    return CreateErrorMessage_NET("15");
                }

                var remotePath = string.Empty;
                dirHandle = sftp.OpenFile(dirListing.OriginalPath + "/" + fileName, "readOnly", "openExisting");
                remotePath = dirListing.OriginalPath + "/" + fileName;

                if (dirHandle == null)
                {
                    // Test if user has home access to directory.
                    dirHandle = sftp.OpenFile(sftpDirectory + "/" + fileName, "readOnly", "openExisting");
                    remotePath = sftpDirectory + "/" + fileName;
                    if (dirHandle == null)
                    {
                        return CreateErrorMessage_NET("11");
                    }
                }

                // saveLocation is joined by concatenation, so it needs a trailing separator.
                string filePath = saveLocation + fileName;

                isSuccess = sftp.DownloadFile(dirHandle, filePath);
                if (!isSuccess)
                {
                    return CreateErrorMessage_NET("18");
                }
                // Removes the path that actually opened, which may be the fallback form under the
                // caller's directory.
                if (_suppress)
                {
                    sftp.RemoveFile(remotePath);
                }
                isSuccess = sftp.CloseHandle(dirHandle);
                if (!isSuccess && !_suppress)
                {
                    return CreateErrorMessage_NET("13");
                }

                sftp.Disconnect();
                return CreateSuccesMessage_NET();
            }
            catch (Exception e)
            {
                return CreateErrorMessage_NET(e.Message);
            }
        }

        /**
         * Downloads all files in a given directory on a SFTP server with a given filter.
         * 
         * @param filter is a string used for filtering the files.
         * @param sftpDirectory is the directory that will be checked for files.
         * @return Returns a XML response
         **/
        public XmlDocument GetFilesWithFilterFromSFTPXML_NET(string filter, string sftpDirectory, bool unzip = false)
        {
            if (CheckForRestricted(_sftpHost))
            {
                return CreateErrorMessage_NET("25");
            }

            // Checked before the try and before connecting, so an empty filter returns without any
            // network work.
            if (string.IsNullOrEmpty(filter))
            {
                return CreateErrorMessage_NET("19");
            }

            // Maps each matched file name to its base64 content. HandleSFTPFilterCommunication
            // fills it, and it becomes the response once the loop ends.
            Dictionary<string, string> xmlDictionary = new Dictionary<string, string>();

            XmlDocument errorDoc = null;
            try
            {
                Chilkat.SFtp sftp = CreateDefaultSFTP(out errorDoc);
                if (errorDoc != null) return errorDoc;

                var dirHandle = sftp.OpenDir("/" + sftpDirectory);

                if (dirHandle == null)
                {
                    return CreateErrorMessage_NET("17");
                }

                var dirListing = sftp.ReadDir(dirHandle);

                if (dirListing == null)
                {
                    return CreateErrorMessage_NET("15");
                }

                int fileCount = dirListing.NumFilesAndDirs;

                int x = 0;

                var matchFilter = BuildRegexFilter(filter);

                while (x < fileCount)
                {
                    Chilkat.SFtpFile file = dirListing.GetFileObject(x);

                    // Directories are skipped by their IsDirectory flag. Unlike the file-saving
                    // methods, this one writes nothing locally, so no local-name check is applied.
                    if (file.IsDirectory)
                    {
                        x++;
                        continue;
                    }

                    if (matchFilter.IsMatch(file.Filename) && matchFilter.Match(file.Filename).Value.Equals(file.Filename))
                    {
                        // Downloads, optionally deletes and unzips, then stores the content. Any
                        // errorDoc it sets aborts the loop with that document, and entries
                        // gathered so far are dropped.
                        HandleSFTPFilterCommunication(sftp, dirListing, file, unzip, ref xmlDictionary, out errorDoc);
                        if (errorDoc != null) return errorDoc;
                    }
                    ++x;
                }

                // The close result is ignored here, so the success document is built even when the
                // close fails.
                sftp.CloseHandle(dirHandle);
                sftp.Disconnect();
                // Each file element carries the name in a filename attribute and the base64
                // content as its text.
                return CreateFullFileDocumentXML_NET(xmlDictionary);
            }
            catch (Exception e)
            {
                return CreateErrorMessage_NET(e.Message);
            }
        }

        /**
         * Downloads 1 file SFTP and Returns the file as a string.
         * 
         * @param fileName is the file that are beeing downloaded.
         * @param sftpDirectory is the directory that will be checked for files.
         * @return Returns a XML string.
         **/
        public XmlDocument GetSpecificFileFromSFTPXML_NET(string fileName, string sftpDirectory)
        {
            if (CheckForRestricted(_sftpHost))
            {
                return CreateErrorMessage_NET("25");
            }

            var isSuccess = false;
            try
            {

                Chilkat.SFtp sftp;
                XmlDocument cDoc;

                sftp = CreateDefaultSFTP(out cDoc);
                if (cDoc != null) return cDoc;

                // The directory is used as given, without a leading slash.
                var dirHandle = sftp.OpenDir(sftpDirectory);

                if (dirHandle == null)
                {
                    return CreateErrorMessage_NET("17");
                }

                var dirListing = sftp.ReadDir(dirHandle);

                if (dirListing == null)
                {
                    return CreateErrorMessage_NET("15");
                }

                XmlDocument errorDoc;
                // Fetches by name, using the listing's OriginalPath. The bytes returned have
                // already been unsigned when PGP is active.
                var fileContent = HandleFileDownload(sftp, dirListing, fileName, out errorDoc);

                if (errorDoc != null)
                {
                    return errorDoc;
                }

                XmlDocument xDoc = new XmlDocument();

                // Parses the bytes as XML. A file that is not XML throws, and the catch below
                // turns that into an error document.
                xDoc.Load(fileContent);
                fileContent.Close();
                fileContent.Dispose();
                sftp.Disconnect();
                return xDoc;

            }
            catch (Exception e)
            {
                return CreateErrorMessage_NET(e.Message);
            }
        }

        /**
         * Downloads all files in a given directory on a SFTP server.
         * 
         * @param sftpDirectory is the directory that will be checked for files.
         * @return Returns a XML response
         **/
        public XmlDocument GetAllFilesFromSFTPXML_NET(string sftpDirectory)
        {
            if (CheckForRestricted(_sftpHost))
            {
                return CreateErrorMessage_NET("25");
            }

            var isSuccess = false;
            try
            {
                Chilkat.SFtp sftp;
                XmlDocument cDoc;

                sftp = CreateDefaultSFTP(out cDoc);
                if (cDoc != null) return cDoc;

                // The leading slash makes an empty argument mean the server root.
                var dirHandle = sftp.OpenDir("/" + sftpDirectory);

                if (dirHandle == null)
                {
                    return CreateErrorMessage_NET("17");
                }

                var dirListing = sftp.ReadDir(dirHandle);

                if (dirListing == null)
                {
                    return CreateErrorMessage_NET("15");
                }

                int fileCount = dirListing.NumFilesAndDirs;

                // The files element is built detached and appended only after the loop, so any
                // early return discards the partial list.
                XmlDocument finalDoc = new XmlDocument();
                XmlNode filesNode = finalDoc.CreateElement("files");

                int x = 0;
                while (x < fileCount)
                {
                    Chilkat.SFtpFile file = dirListing.GetFileObject(x);

                    if (file.IsDirectory)
                    {
                        x++;
                        continue;
                    }

                    XmlDocument errorDoc;
                    // With PGP active, the content has already been unsigned when it comes back.
                    MemoryStream isBytes = HandleFileDownload(sftp, dirListing, file, out errorDoc);
                    if (errorDoc != null) return errorDoc;

                    // An empty remote file counts as a failure. Its node is still built, but the
                    // method then returns an error document instead of the listing.
                    isSuccess = (isBytes != null && isBytes.Length > 0);
                    // Base64 lets binary content be stored as element text without escaping
                    // problems.
                    string xml = Convert.ToBase64String(isBytes.ToArray());

                    XmlNode fileNode = finalDoc.CreateElement("file");

                    XmlAttribute filenameAttribute = finalDoc.CreateAttribute("filename");
                    filenameAttribute.Value = file.Filename;
                    fileNode.Attributes.Append(filenameAttribute);
                
                    fileNode.InnerText = xml;
                    filesNode.AppendChild(fileNode);
                    isBytes.Close();
                    isBytes.Dispose();

                    if (!isSuccess)
                    {
                        return CreateErrorMessage_NET("18");
                    }

                    if (_suppress)
                    {
                        // Deletes only with _suppress set, using the listing's reported path. The
                        // RemoveFile result is not checked.
                        sftp.RemoveFile(dirListing.OriginalPath + "/" + file.Filename);
                    }
                    ++x;
                }

                // Closes the directory handle once, after every file was read through handles that
                // HandleFileDownload opened and closed.
                isSuccess = sftp.CloseHandle(dirHandle);
                if (!isSuccess && !_suppress)
                {
                    return CreateErrorMessage_NET("13");
                }

                sftp.Disconnect();
                finalDoc.AppendChild(filesNode);
                return finalDoc;
            }
            catch (Exception e)
            {
                return CreateErrorMessage_NET(e.Message);
            }
        }

        /**
         * Uploads a file to an SFTP server.
         * 
         * @param doc is the document that will be uploaded.
         * @param sftpDirectory is the directory that the file will be uploaded to.
         * @param fileName is the name of the file that will be uploaded.
         * @return Returns a XML message with the response.
         **/
        public XmlDocument UploadFileToSFTPXML_NET(XmlDocument doc, string sftpDirectory, string fileName = "", string encoding = "utf-8")
        {
            if (CheckForRestricted(_sftpHost))
            {
                return CreateErrorMessage_NET("25");
            }

            // An empty encoding falls back to UTF-8, and the name is lowercased before the client
            // uses it.
            if (string.IsNullOrEmpty(encoding))
            {
                encoding = "utf-8";
            }
            var isSuccess = false;
            try
            {
                Chilkat.SFtp sftp;
                XmlDocument cDoc;

                sftp = CreateDefaultSFTP(out cDoc);
                if (cDoc != null) return cDoc;

                // Acts as an existence check on the target directory before a file name is picked.
                var handle = sftp.OpenDir(sftpDirectory);
                if (handle == null)
                {
                    return CreateErrorMessage_NET("10");
                }

                // A missing name becomes a new GUID plus ".xml", or ".pgp" when signing is active,
                // so repeated calls do not overwrite each other.
                if (string.IsNullOrEmpty(fileName))
                {
                    var guid = Guid.NewGuid();

                    if (!pgpSigningActive)
                    {
                        fileName = guid.ToString() + ".xml";
                    }
                    else
                    {
                        fileName = guid.ToString() + ".pgp";
                    }
                }

                if (string.IsNullOrEmpty(sftpDirectory))
                {
                    var realPath = sftp.RealPath(".", "");
                    handle = sftp.OpenFile("/" + realPath + "/" + fileName, "writeOnly", "createTruncate");
                }
                else
                {
                    // Tries the directory as given first, with a leading slash, and falls back to
                    // RealPath resolution when the server refuses it.
                    handle = sftp.OpenFile("/" + sftpDirectory + "/" + fileName, "writeOnly", "createTruncate");
                    if (handle == null)
                    {
                        var realPath = sftp.RealPath(".", sftpDirectory);
                        handle = sftp.OpenFile("/" + realPath + "/" + fileName, "writeOnly", "createTruncate");
                    }
                }

                if (handle == null)
                {
                    return CreateErrorMessage_NET("11");
                }

                // With signing, the signed text from PGPSignXml is written instead of the
                // document's OuterXml. Either way WriteFileText encodes the text with the given
                // charset.
                if (pgpSigningActive)
                {
                    isSuccess = sftp.WriteFileText(handle, encoding.ToLower(), PGPSignXml(doc));
                }
                else
                {
                    isSuccess = sftp.WriteFileText(handle, encoding.ToLower(), doc.OuterXml);
                }

                if (!isSuccess)
                {
                    return CreateErrorMessage_NET("12");
                }

                isSuccess = sftp.CloseHandle(handle);
                if (!isSuccess && !_suppress)
                {
                    return CreateErrorMessage_NET("13");
                }
                sftp.Disconnect();
                return CreateSuccesMessage_NET();
            }
            catch (Exception e)
            {
                return CreateErrorMessage_NET(e.Message);
            }
        }

        /// <summary>
        /// Uploads all given files in the document to the SFTP server in the given directory
        /// </summary>
        /// <param name="doc">Holds the files as base64 strings.</param>
        /// <param name="sftpDirectory">Directory for where the files are uploaded to.</param>
        /// <param name="encoding">The encoding of the data</param>
        /// <returns>A xml message with the response.</returns>
        /// <seealso cref="UploadFileToSFTPXML_NET(XmlDocument, string, string, string)"/>
        /// <seealso cref="PGPSignBase64String(string)"/>
        public XmlDocument UploadFilesToSFTPXML_NET(XmlDocument doc, string sftpDirectory, string encoding = "utf-8")
        {
            if (CheckForRestricted(_sftpHost))
            {
                return CreateErrorMessage_NET("25");
            }

            if (string.IsNullOrEmpty(encoding))
            {
                encoding = "utf-8";
            }
            try
            {
                Chilkat.SFtp sftp;
                XmlDocument cDoc;

                sftp = CreateDefaultSFTP(out cDoc);
                if (cDoc != null)
                {
                    return cDoc;
                }
                var handle = sftp.OpenDir(sftpDirectory);
                if (handle == null)
                {
                    return CreateErrorMessage_NET("10");
                }

                // Selects file elements at any depth. Each element's id attribute names the remote
                // file, and its text is the base64 content.
                XmlNodeList files = doc.SelectNodes("//file");

                foreach (XmlNode file in files)
                {
                    // An element with no id gets a GUID name further down, so every element
                    // without an id becomes a separate file.
                    string fileName = file.Attributes["id"] != null ? file.Attributes["id"].Value : string.Empty;
                    byte[] base64Data;
                    // Signing decodes the base64, signs the decoded text and yields the signed
                    // bytes. Otherwise the text is just decoded.
                    if (pgpSigningActive)
                    {
                        base64Data = PGPSignBase64String(file.InnerText);
                    }
                    else
                    {
                        base64Data = Convert.FromBase64String(file.InnerText);
                    }

                    if (string.IsNullOrEmpty(fileName))
                    {
                        if (!pgpSigningActive)
                        {
                            fileName = Guid.NewGuid().ToString() + ".xml";
                        }
                        else
                        {
                            fileName = Guid.NewGuid().ToString() + ".pgp";
                        }
                    }

                    // The same two-step path resolution as the single upload, with paths built
                    // through string.Format.
                    if (string.IsNullOrEmpty(sftpDirectory))
                    {
                        var realPath = sftp.RealPath(".", "");
                        handle = sftp.OpenFile(string.Format("/{0}/{1}", realPath, fileName), "writeOnly", "createTruncate");
                    }
                    else
                    {
                        handle = sftp.OpenFile(string.Format("/{0}/{1}", sftpDirectory, fileName), "writeOnly", "createTruncate");
                        if (handle == null)
                        {
                            var realPath = sftp.RealPath(".", sftpDirectory);
                            handle = sftp.OpenFile(string.Format("/{0}/{1}", realPath, fileName), "writeOnly", "createTruncate");
                        }
                    }

                    if (handle == null)
                    {
                        return CreateErrorMessage_NET("11");
                    }

                    // Treats the bytes as UTF-8 and re-encodes them into the requested charset.
                    // With "iso-8859-1", the UTF-8 pair C3 A9 for é becomes the single byte E9. An
                    // unknown charset name throws, and the catch reports it.
                    System.Text.Encoding encodingFormat = System.Text.Encoding.GetEncoding(encoding);
                    byte[] convertedData = System.Text.Encoding.Convert(System.Text.Encoding.UTF8, encodingFormat, base64Data);

                    // Writes the whole buffer at offset 0. Because the file was opened with
                    // "createTruncate", that is the entire content.
                    if (!sftp.WriteFileBytes64(handle, 0, convertedData))
                    {
                        return CreateErrorMessage_NET("12");
                    }

                    // Any failure stops the loop, and files already written stay on the server.
                    if (!sftp.CloseHandle(handle) && !_suppress)
                    {
                        return CreateErrorMessage_NET("13");
                    }
                }

                sftp.Disconnect();
                return CreateSuccesMessage_NET();
            }
            catch (Exception e)
            {
                return CreateErrorMessage_NET(e.Message);
            }
        }

        /**
         * Test the connection to the SFTP server.
         *
         * @param sftpDirectory is the directory that will be checked.
         * @return Returns Success or an Error message.
         **/
        public XmlDocument TestConnection(string sftpDirectory)
        {
            // This method has no denied-host check and no try block, so exceptions from the client
            // or from key file reading reach the caller directly.
            Chilkat.SFtp sftp;
            XmlDocument cDoc;

            sftp = CreateDefaultSFTP(out cDoc);
            if (cDoc != null) return cDoc;

            // A working test opens and reads the directory; the leading slash makes an empty
            // argument test the server root.
            var dirHandle = sftp.OpenDir("/" + sftpDirectory);

            if (dirHandle == null)
            {
                return CreateErrorMessage_NET("17");
            }

            var dirListing = sftp.ReadDir(dirHandle);

            if (dirListing == null)
            {
                return CreateErrorMessage_NET("15");
            }
            // Success means connect, authenticate, initialise, open and read the directory all
            // succeeded.
            return CreateSuccesMessage_NET("Connection OK");
        }

        public XmlDocument GetVersion()
        {
            return CreateSuccesMessage_NET(Assembly.GetAssembly(typeof(DalrodexSFTPCommunication)).GetName().Version.ToString());
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Any non-null key document turns signing on; its content is not checked here.
        /// </summary>
        private bool PGPSigningActive()
        {
            return _pgpKeys != null;
        }

        /// <summary>
        /// Returns true when the host matches the denied host by name, or matches one of the
        /// address strings that the denied name resolves to.
        /// </summary>
        private bool CheckForRestricted(string host)
        {
            if (host.Equals(deniedHost, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            IPAddress[] tHost;
            try
            {
                // Resolves the denied name on every call. If resolution fails with a
                // SocketException, only the name comparison above counts.
                tHost = Dns.GetHostAddresses(deniedHost);
            }
            catch (SocketException)
            {
                return false;
            }
            List<string> lhost = new List<string>();
            foreach (var ip in tHost)
            {
                lhost.Add(ip.ToString());
            }
            var hostaddr = lhost.FirstOrDefault(x => x.Equals(host, StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrEmpty(hostaddr))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Handles one matched file: it downloads the file into memory, removes it remotely under
        /// _suppress, unzips it on request, and stores the base64 content under the file name. A
        /// download error sets errorDocument and adds no entry.
        /// </summary>
        private void HandleSFTPFilterCommunication(Chilkat.SFtp sftp, Chilkat.SFtpDir sftpDir, Chilkat.SFtpFile sftpFile, bool unzip, ref Dictionary<string, string> xmlDictionary, out XmlDocument errorDocument)
        {
            var success = true;

            errorDocument = null;

            MemoryStream isBytes = HandleFileDownload(sftp, sftpDir, sftpFile, out errorDocument);
            if (errorDocument != null)
            {
                return;
            }

            // success stays true unless a removal is attempted, and a removal happens only with
            // _suppress set.
            if (_suppress && isBytes != null)
            {
                success = sftp.RemoveFile(sftpDir.OriginalPath + "/" + sftpFile.Filename);
            }

            if (unzip)
            {
                // The zipped stream is disposed inside Unzip, so the variable now refers only to
                // the new stream with the extracted bytes.
                MemoryStream unzippedStream = Unzip(isBytes);
                isBytes = unzippedStream;
            }

            if (!success && !_suppress)
            {
                errorDocument = CreateErrorMessage_NET("13");
            }

            try
            {
                // On any exception, the dictionary gets the error document's inner XML in place of
                // base64 content, so other files are still returned.
                string xml = Convert.ToBase64String(isBytes.ToArray());
                xmlDictionary.Add(sftpFile.Filename, xml);
            }
            catch (Exception ex)
            {
                xmlDictionary.Add(sftpFile.Filename, CreateErrorMessage_NET(ex.Message).InnerXml);
            }
            finally
            {
                // Closing in finally releases the stream whether encoding succeeded or not.
                if (isBytes != null)
                {
                    isBytes.Close();
                    isBytes.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads the file in 8192-byte requests until an empty chunk comes back. A 20000-byte file
        /// gives chunks of 8192, 8192 and 3616 bytes at offsets 0, 8192 and 16384, then an empty
        /// read at 24576 ends the loop.
        /// </summary>
        private MemoryStream HandleFileDownload(Chilkat.SFtp sftp, Chilkat.SFtpDir directory, Chilkat.SFtpFile file, out XmlDocument errorDocument)
        {
            errorDocument = null;

            var handle = sftp.OpenFile(directory.OriginalPath + "/" + file.Filename, "readOnly", "openExisting");

            if (handle == null)
            {
                errorDocument = CreateErrorMessage_NET("11");
                return null;
            }

            MemoryStream isBytes = new MemoryStream();
            long offset = 0;
            int length = 8192;
            // The offset moves by the requested length rather than the bytes received, so the loop
            // relies on each full read returning a whole chunk.
            byte[] fileBytes = sftp.ReadFileBytes64(handle, offset, length);
            while (fileBytes.Length != 0)
            {
                isBytes.Write(fileBytes, 0, fileBytes.Length);
                offset += length;
                fileBytes = sftp.ReadFileBytes64(handle, offset, length);
            }
            isBytes.Flush();
            // Rewinds, so later readers such as XmlDocument.Load or CheckPGPSigning start at the
            // first byte.
            isBytes.Seek(0, SeekOrigin.Begin);

            // The file handle is closed before PGP processing, and the close result is not
            // checked.
            sftp.CloseHandle(handle);

            if (pgpSigningActive)
            {
                // With signing active, the stream passed back is the one Unsign returns, not the
                // downloaded stream.
                return CheckPGPSigning(isBytes);
            }
            else
            {
                return isBytes;
            }
        }

        /// <summary>
        /// Same chunked read as the SFtpFile overload, but the path is built from a plain name, for
        /// when only the file name is known.
        /// </summary>
        private MemoryStream HandleFileDownload(Chilkat.SFtp sftp, Chilkat.SFtpDir directory, string fileName, out XmlDocument errorDocument)
        {
            errorDocument = null;

            var handle = sftp.OpenFile(directory.OriginalPath + "/" + fileName, "readOnly", "openExisting");

            if (handle == null)
            {
                errorDocument = CreateErrorMessage_NET("11");
                return null;
            }

            MemoryStream isBytes = new MemoryStream();
            long offset = 0;
            int length = 8192;
            byte[] fileBytes = sftp.ReadFileBytes64(handle, offset, length);
            while (fileBytes.Length != 0)
            {
                isBytes.Write(fileBytes, 0, fileBytes.Length);
                offset += length;
                fileBytes = sftp.ReadFileBytes64(handle, offset, length);
            }
            isBytes.Flush();
            isBytes.Seek(0, SeekOrigin.Begin);

            sftp.CloseHandle(handle);

            if (pgpSigningActive)
            {
                return CheckPGPSigning(isBytes);
            }
            else
            {
                return isBytes;
            }
        }

        /// <summary>
        /// Passes the downloaded stream to Unsign, together with the connection password and a
        /// public key from PGPKeyHelper, and returns the stream Unsign produces.
        /// </summary>
        private MemoryStream CheckPGPSigning(MemoryStream input)
        {
            PGPSigningHelper helper = new PGPSigningHelper();
            PGPKeyHelper keyHelper = new PGPKeyHelper();
            return helper.Unsign(input, _password, keyHelper.GetDALRAVIKTestPublicKey(), false);
        }

        /// <summary>
        /// Signs the document's OuterXml with the private key and password held in _pgpKeys, writes
        /// into an in-memory stream, and returns that content as text.
        /// </summary>
        private string PGPSignXml(XmlDocument document)
        {
            PGPSigningHelper helper = new PGPSigningHelper();
            PGPKeyHelper keyHelper = new PGPKeyHelper();
            MemoryStream output = new MemoryStream();

            helper.SignFile(document.OuterXml, keyHelper.GetPrivateKey(_pgpKeys), output, keyHelper.GetPassword(_pgpKeys).ToArray(), true, false);
            output.Position = 0; // Must reset to position 0 before reading, otherwise, it will be empty.

            return helper.GetString(output);
        }

        /// <summary>
        /// Same signing as PGPSignXml, but returns the signed output as raw bytes instead of text.
        /// </summary>
        private byte[] PGPSignXmlByteArray(XmlDocument document)
        {
            PGPSigningHelper helper = new PGPSigningHelper();
            PGPKeyHelper keyHelper = new PGPKeyHelper();
            MemoryStream output = new MemoryStream();

            helper.SignFile(document.OuterXml, keyHelper.GetPrivateKey(_pgpKeys), output, keyHelper.GetPassword(_pgpKeys).ToArray(), true, false);
            output.Position = 0; // Must reset to position 0 before reading, otherwise, it will be empty.

            return output.ToArray();
        }

        /// <summary>
        /// Signs the given base64 string containing text by PGP-standards
        /// </summary>
        /// <param name="baseSixtyFourString">A base 64 string containing the string that needs to be signed.</param>
        /// <returns>A PGP signed byte array from the base64 decoded string</returns>
        /// <seealso cref="PGPSignXml(XmlDocument)"/>
        /// <seealso cref="PGPSignXmlByteArray(XmlDocument)"/>
        private byte[] PGPSignBase64String(string baseSixtyFourString)
        {
            // The decoded bytes are read back as UTF-8 text before signing, so the base64 input
            // should carry UTF-8 text. Invalid base64 throws a FormatException.
            byte[] stringInBase64Decoded = Convert.FromBase64String(baseSixtyFourString);
            PGPSigningHelper helper = new PGPSigningHelper();
            PGPKeyHelper keyHelper = new PGPKeyHelper();

            var input = new MemoryStream();
            helper.SignFile(Encoding.UTF8.GetString(stringInBase64Decoded), keyHelper.GetPrivateKey(_pgpKeys), input, keyHelper.GetPassword(_pgpKeys).ToArray(), true, false);
            input.Position = 0; // Must reset to position 0 before reading, otherwise, it will be empty.

            return input.ToArray();
        }

        /// <summary>
        /// Examples: "a.xml" passes; "..", an empty name and "sub/a.xml" fail, because "/" is in
        /// the invalid-character set on every platform.
        /// </summary>
        private static bool IsPlainFileName(string name)
        {
            return !string.IsNullOrEmpty(name)
                && name != "."
                && name != ".."
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// Resolves both paths to full form and checks a prefix. With base "C:\in", the entry
        /// "..\x.txt" resolves to "C:\x.txt" and fails. An empty base means the current directory.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string entryName)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            // The trailing separator prevents a sibling such as "C:\in2\f.txt" from passing as
            // inside "C:\in".
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            string target = Path.GetFullPath(Path.Combine(root, entryName));
            return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Extracts every entry that resolves inside saveLocation and skips the others, then
        /// deletes the archive file. Errors go to the calling method's catch.
        /// </summary>
        private void Unzip(string fullFileName, string saveLocation)
        {
            try
            {
                using (ZipFile zip1 = ZipFile.Read(fullFileName))
                {
                    foreach (ZipEntry e in zip1)
                    {
                        if (!IsInsideFolder(saveLocation, e.FileName))
                        {
                            continue;
                        }
                        e.Extract(saveLocation);
                    }
                }

                // Runs only after extraction completes; if an exception occurs the archive is left
                // on disk.
                File.Delete(fullFileName);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Extracts every entry into one result stream back to back, so two entries of 10 and 20
        /// bytes give a 30-byte stream. The input stream is disposed in finally, on success and
        /// failure alike.
        /// </summary>
        private MemoryStream Unzip(MemoryStream zippedStream)
        {
            try
            {
                var resultStream = new MemoryStream();
                using (ZipFile zip1 = ZipFile.Read(zippedStream))
                {
                    foreach (ZipEntry e in zip1)
                    {
                        e.Extract(resultStream);
                    }
                }

                if (resultStream != null)
                {
                    resultStream.Flush();
                    // Rewinds so that the caller's ToArray and any later reader see the extracted
                    // bytes from the start.
                    resultStream.Seek(0, SeekOrigin.Begin);
                }
                return resultStream;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (zippedStream != null)
                {
                    zippedStream.Close();
                    zippedStream.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds a ready session in a fixed order: timeouts, unlock, connect, authenticate,
        /// initialise SFTP. On the first failure it returns null and sets errorDocument, so callers
        /// must check errorDocument before using the result.
        /// </summary>
        private Chilkat.SFtp CreateDefaultSFTP(out XmlDocument errorDocument)
        {
            errorDocument = null;
            bool success = false;

            var sftp = new Chilkat.SFtp();

            // Use a timeout (15 seconds default)
            sftp.ConnectTimeoutMs = _sftpConnectionTimeoutMillis;

            // Set the idle timeout (30 seconds default)
            sftp.IdleTimeoutMs = _sftpIdleTimeoutMillis;

            // Unlocking must precede Connect; if it fails, no network connection is attempted.
            success = sftp.UnlockComponent(_chillkatKey);
            if (!success)
            {
                errorDocument = CreateErrorMessage_NET("4");
                return null;
            }


            success = sftp != null;
            if (!success)
            {
                errorDocument = CreateErrorMessage_NET("4");
                return null;
            }

            // Only establishes the SSH transport; no file operations are possible until
            // authentication and InitializeSftp succeed.
            success = sftp.Connect(_sftpHost, _port);
            if (!success)
            {
                errorDocument = CreateErrorMessage_NET("5");
                return null;
            }
            // An XML key counts only when it has at least one child node, so an empty XmlDocument
            // falls through to the key file or the password.
            if (_xmlKey != null && _xmlKey.ChildNodes != null && _xmlKey.ChildNodes.Count > 0)
            {
                SshKey sshKeyRSA = new SshKey();
                // Set the PKCS8 private key password
                sshKeyRSA.Password = _password;
                // Returns the first privatekey element's text. With no such element it returns an
                // empty string, which makes the key parse below fail.
                string privateKey = GetPrivateKeyFromXml(_xmlKey);

                success = sshKeyRSA.FromOpenSshPrivateKey(privateKey);
                if (!success)
                {
                    errorDocument = CreateErrorMessage_NET("7");
                    return null;
                }

                success = sftp.AuthenticatePk(_userName, sshKeyRSA);
            }
            else if (!string.IsNullOrEmpty(_keyLocation))
            {
                SshKey sshKeyRSA = new SshKey();
                // Set the PKCS8 private key password
                sshKeyRSA.Password = _password;
                // Reads the key text from disk. A missing file throws, and in the transfer methods
                // that exception becomes an error document.
                string privateKey = File.ReadAllText(_keyLocation);

                success = sshKeyRSA.FromOpenSshPrivateKey(privateKey);
                if (!success)
                {
                    errorDocument = CreateErrorMessage_NET("7");
                    return null;
                }

                success = sftp.AuthenticatePk(_userName, sshKeyRSA);
            }
            else
            {
                // Used when neither form of key is configured; the same password field also serves
                // as key passphrase in the branches above.
                success = sftp.AuthenticatePw(_userName, _password);
            }
            if (!success)
            {
                errorDocument = CreateErrorMessage_NET("8");
                return null;
            }

            // Must follow authentication; OpenDir, OpenFile and the other calls in this class need
            // an initialised SFTP channel.
            success = sftp.InitializeSftp();
            if (!success)
            {
                errorDocument = CreateErrorMessage_NET("9");
                return null;
            }

            return sftp;
        }

        /// <summary>
        /// Returns the first publickey element's text, or an empty string when none exists, because
        /// the indexer yields null for an empty node list.
        /// </summary>
        private string GetPublicKeyFromXml(XmlDocument key)
        {
            XmlElement elem = (XmlElement)key.GetElementsByTagName("publickey")[0];
            if (elem != null)
            {
                return elem.InnerText;
            }
            return string.Empty;
        }

        private string GetPrivateKeyFromXml(XmlDocument key)
        {
            XmlElement elem = (XmlElement)key.GetElementsByTagName("privatekey")[0];
            if (elem != null)
            {
                return elem.InnerText;
            }
            return string.Empty;
        }

        /// <summary>
        /// DocumentElement is still null on a new document, and InsertBefore with a null reference
        /// node appends, so the declaration comes first and the root appended later follows it.
        /// </summary>
        private XmlDocument CreateFileListDocument_NET(List<string> fileNames)
        {
            XmlDocument xDoc = new XmlDocument();
            XmlDeclaration declaration = xDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement root = xDoc.DocumentElement;
            xDoc.InsertBefore(declaration, root);

            XmlElement filesNode = xDoc.CreateElement("files");
            foreach (string fileName in fileNames)
            {
                XmlElement fileNode = xDoc.CreateElement("file");
                XmlText namenode = xDoc.CreateTextNode(fileName);
                fileNode.AppendChild(namenode);
                filesNode.AppendChild(fileNode);
            }

            xDoc.AppendChild(filesNode);
            return xDoc;
        }

        /// <summary>
        /// An empty message produces an empty success element; otherwise the message becomes its
        /// text.
        /// </summary>
        private XmlDocument CreateSuccesMessage_NET(string message = "")
        {
            XmlDocument xDoc = new XmlDocument();
            XmlDeclaration declaration = xDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement root = xDoc.DocumentElement;
            xDoc.InsertBefore(declaration, root);

            XmlElement successNode = xDoc.CreateElement("success");
            if (!string.IsNullOrEmpty(message))
            {
                XmlText successText = xDoc.CreateTextNode(message);
                successNode.AppendChild(successText);
            }

            xDoc.AppendChild(successNode);
            return xDoc;
        }

        /// <summary>
        /// The message becomes the error element's text, escaped as needed, whether it is a short
        /// code or an exception message.
        /// </summary>
        private XmlDocument CreateErrorMessage_NET(string message)
        {
            XmlDocument xDoc = new XmlDocument();
            XmlDeclaration declaration = xDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement root = xDoc.DocumentElement;
            xDoc.InsertBefore(declaration, root);

            XmlElement errorNode = xDoc.CreateElement("error");
            XmlText errortext = xDoc.CreateTextNode(message);
            errorNode.AppendChild(errortext);


            xDoc.AppendChild(errorNode);
            return xDoc;
        }

        /// <summary>
        /// Puts the file name as text and the value in a content child, parsed as XML markup, so
        /// the value must be a well-formed fragment or InnerXml throws.
        /// </summary>
        private XmlDocument CreateFullFileDocument_NET(Dictionary<string, string> fileList)
        {
            XmlDocument xDoc = new XmlDocument();
            XmlDeclaration declaration = xDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement root = xDoc.DocumentElement;
            xDoc.InsertBefore(declaration, root);

            XmlElement filesNode = xDoc.CreateElement("files");
            foreach (var file in fileList)
            {
                XmlElement fileNode = xDoc.CreateElement("file");
                XmlText namenode = xDoc.CreateTextNode(file.Key);
                fileNode.AppendChild(namenode);
                XmlElement contentElement = xDoc.CreateElement("content");
                contentElement.InnerXml = file.Value;
                fileNode.AppendChild(contentElement);
                filesNode.AppendChild(fileNode);
            }

            xDoc.AppendChild(filesNode);
            return xDoc;
        }

        /// <summary>
        /// The name goes in a filename attribute and the content as escaped text, unlike
        /// CreateFullFileDocument_NET, which parses the content as markup.
        /// </summary>
        private XmlDocument CreateFullFileDocumentXML_NET(Dictionary<string, string> fileList)
        {
            XmlDocument xDoc = new XmlDocument();
            XmlDeclaration declaration = xDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement root = xDoc.DocumentElement;
            xDoc.InsertBefore(declaration, root);

            XmlElement filesNode = xDoc.CreateElement("files");
            foreach (var file in fileList)
            {
                XmlElement fileNode = xDoc.CreateElement("file");
                XmlAttribute filenameAttribute = xDoc.CreateAttribute("filename");
                filenameAttribute.Value = file.Key;
                fileNode.InnerText = file.Value;
                fileNode.Attributes.Append(filenameAttribute);
                filesNode.AppendChild(fileNode);
            }

            xDoc.AppendChild(filesNode);
            return xDoc;
        }

        /// <summary>
        /// Builds the regex filter.
        /// </summary>
        /// <param name="filter">The string containing the filter format (e.g. "*.xml")</param>
        /// <returns>A regex built from the filter, or null when the filter holds no valid parts.
        /// <para/>Filter: "*.png" --&gt; Result: ".*\.png"
        /// <para/>Filter: "*.xml" --&gt; Result: ".*\.xml"
        /// <para/>Filter: "Prometheus*" --&gt; Result: "Prometheus.*"
        /// <para/>Filter: "*Test*" --&gt; Result: ".*Test.*"
        /// <para/>Filter: "*ABC*.xml" --&gt; Result: ".*ABC|.*\.xml"
        /// </returns>
        private Regex BuildRegexFilter(string filter)
        {
            // Splits on asterisks and drops empty pieces, so "a**b" and "a*b" both give the pieces
            // "a" and "b". Each piece is escaped, so "." becomes "\.".
            string[] splittedStrings = filter.Split(new[] { "*" }, StringSplitOptions.RemoveEmptyEntries);
            StringBuilder filterString = new StringBuilder();
            if (splittedStrings != null && splittedStrings.Length > 0)
            {
                for (int i = 0; i < splittedStrings.Length; i++)
                {
                    string part = Regex.Escape(splittedStrings[i]);
                    filterString.Append(part);
                    // When the filter ends with an asterisk, ".*" follows every piece, so "data*"
                    // gives "data.*".
                    if (filter.EndsWith("*"))
                    {
                        if (i == 0 && filter.StartsWith("*"))
                        {
                            filterString.Insert(0, ".*");
                        }
                        filterString.Append(".*");
                    }
                    else if (filter.StartsWith("*"))
                    {
                        if (i == 0)
                        {
                            filterString.Insert(i, ".*");
                        }
                        else
                        {
                            // Inserts "|.*" just before the piece appended above. Tracing "*a*b":
                            // the first step gives ".*a", the second appends "b" and inserts to
                            // give ".*a|.*b".
                            filterString.Insert(filterString.Length - part.Length, "|.*");
                        }
                    }
                    else
                    {
                        // With no asterisk at either end, ".*" goes only between pieces, so "a*b"
                        // gives "a.*b".
                        if (i + 1 < splittedStrings.Length)
                        {
                            filterString.Append(".*");
                        }
                    }
                }
            }
            else if (filter.Equals("*"))
            {
                // Matches only a lone asterisk; a filter made only of asterisks, such as "**",
                // falls to the null return.
                filterString.Append(".*");
            }
            else
            {
                // No valid filter strings found.
                return null;
            }
            // The pattern is unanchored, so callers compare the first match with the whole name to
            // require a full match.
            return new Regex(filterString.ToString());
        }

        /// <summary>
        /// Fetches text from a public web service and trims surrounding whitespace such as the
        /// trailing newline. The WebClient is disposed after the call, and network errors reach the
        /// caller as exceptions.
        /// </summary>
        public string GetPublicIP()
        {
            using (var client = new WebClient())
            {
                return client.DownloadString("http://icanhazip.com").Trim();
            }
        }
        #endregion Private Methods
    }
}
