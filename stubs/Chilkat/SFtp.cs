// Stand-in for Chilkat's SFtp (Chilkat is not served): the session calls 003 and 008 make, done through
// SSH.NET. Handles are strings; a call that fails returns null or false, as the callers expect.
// UnlockComponent is a licence check: it refuses every code. Only a test's own call (OpenForTest, visible to
// the Tests assembly alone) opens it, for the test's own thread and until the returned scope is disposed.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Tests")]

namespace Chilkat
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.Sockets;
    using System.Text;
    using Renci.SshNet;

    public class SFtp
    {
        [ThreadStatic]
        private static bool openedForTest;

        private readonly Dictionary<string, object> handles = new Dictionary<string, object>();
        private readonly HashSet<string> atEnd = new HashSet<string>();
        private SftpClient client;
        private string host;
        private int port;
        private int nextHandle;

        public int ConnectTimeoutMs { get; set; } = 30000;

        public int IdleTimeoutMs { get; set; }

        /// <summary>
        /// Opens the licence check for the calling thread until the returned scope is disposed. Tests only.
        /// </summary>
        internal static IDisposable OpenForTest()
        {
            openedForTest = true;
            return new TestScope();
        }

        public bool UnlockComponent(string unlockCode)
        {
            return openedForTest;
        }

        /// <summary>
        /// Reaches the server; SSH.NET starts the session itself when it authenticates.
        /// </summary>
        public bool Connect(string hostname, int portNumber)
        {
            try
            {
                using (TcpClient tcp = new TcpClient())
                {
                    if (!tcp.ConnectAsync(hostname, portNumber).Wait(ConnectTimeoutMs))
                        return false;
                }
                host = hostname;
                port = portNumber;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool AuthenticatePw(string login, string password)
        {
            return Authenticate(new PasswordAuthenticationMethod(login, password));
        }

        public bool AuthenticatePk(string username, SshKey privateKey)
        {
            return privateKey.KeyFile != null && Authenticate(new PrivateKeyAuthenticationMethod(username, privateKey.KeyFile));
        }

        private bool Authenticate(AuthenticationMethod method)
        {
            if (host == null)
                return false;
            ConnectionInfo info = new ConnectionInfo(host, port, method.Username, method);
            info.Timeout = TimeSpan.FromMilliseconds(ConnectTimeoutMs);
            client = new SftpClient(info);
            if (IdleTimeoutMs > 0)
                client.OperationTimeout = TimeSpan.FromMilliseconds(IdleTimeoutMs);
            try
            {
                client.Connect();
                return true;
            }
            catch (Exception)
            {
                client.Dispose();
                client = null;
                return false;
            }
        }

        public bool InitializeSftp()
        {
            // In this stub this only reports whether authentication left a connected client, with
            // no step of its own; Chilkat's InitializeSftp starts the SFTP subsystem on the SSH
            // session.
            return client != null && client.IsConnected;
        }

        public string RealPath(string originalPath, string composePath)
        {
            try
            {
                // Only "." asks the server for anything (the working directory); other paths are
                // joined as plain text. Chilkat's RealPath has the server resolve the path,
                // including ".." and links.
                string path = originalPath == "." ? client.WorkingDirectory : originalPath;
                return string.IsNullOrEmpty(composePath) ? path : path.TrimEnd('/') + "/" + composePath;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public string OpenDir(string path)
        {
            try
            {
                return client.GetAttributes(path.Length == 0 ? "." : path).IsDirectory ? AddHandle(path) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public SFtpDir ReadDir(string handle)
        {
            try
            {
                string path = (string)handles[handle];
                List<SFtpFile> files = client.ListDirectory(path.Length == 0 ? "." : path)
                    .Where(f => f.Name != "." && f.Name != "..")
                    .Select(f => new SFtpFile { Filename = f.Name, IsDirectory = f.IsDirectory })
                    .ToList();
                return new SFtpDir(path, files);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Opens a remote file: "readOnly"/"openExisting" to read, "writeOnly"/"createTruncate" to write.
        /// </summary>
        public string OpenFile(string remotePath, string access, string createDisposition)
        {
            try
            {
                // Every disposition other than createTruncate opens an existing file, and every
                // access other than readOnly gives write-only. So Chilkat values such as
                // openOrCreate, appendOrCreate or readWrite are not honoured in this stub.
                FileMode mode = createDisposition == "createTruncate" ? FileMode.Create : FileMode.Open;
                FileAccess fileAccess = access == "readOnly" ? FileAccess.Read : FileAccess.Write;
                return AddHandle(client.Open(remotePath, mode, fileAccess));
            }
            catch (Exception)
            {
                return null;
            }
        }

        public bool UploadFile(string handle, string fromLocalFilePath)
        {
            return Try(() =>
            {
                using (FileStream local = File.OpenRead(fromLocalFilePath))
                    local.CopyTo(FileOf(handle));
            });
        }

        public bool DownloadFile(string handle, string toLocalFilePath)
        {
            return Try(() =>
            {
                using (FileStream local = File.Create(toLocalFilePath))
                    FileOf(handle).CopyTo(local);
            });
        }

        public bool WriteFileText(string handle, string charset, string textData)
        {
            return Try(() =>
            {
                byte[] data = Encoding.GetEncoding(charset).GetBytes(textData);
                FileOf(handle).Write(data, 0, data.Length);
            });
        }

        public bool WriteFileBytes64(string handle, long offset, byte[] data)
        {
            return Try(() =>
            {
                Stream file = FileOf(handle);
                file.Position = offset;
                file.Write(data, 0, data.Length);
            });
        }

        public byte[] ReadFileBytes64(string handle, long offset, int numBytes)
        {
            try
            {
                FileOf(handle).Position = offset;
                return ReadFileBytes(handle, numBytes);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads up to numBytes from the file's position; Eof tells whether the read reached the end.
        /// </summary>
        public byte[] ReadFileBytes(string handle, int numBytes)
        {
            try
            {
                Stream file = FileOf(handle);
                byte[] buffer = new byte[numBytes];
                int read = 0, count;
                while (read < numBytes && (count = file.Read(buffer, read, numBytes - read)) > 0)
                    read += count;
                if (file.Position >= file.Length)
                    atEnd.Add(handle);
                Array.Resize(ref buffer, read);
                return buffer;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public bool Eof(string handle)
        {
            return atEnd.Contains(handle);
        }

        public int GetFileSize32(string pathOrHandle, bool followLinks, bool isHandle)
        {
            try
            {
                return (int)(isHandle ? FileOf(pathOrHandle).Length : client.GetAttributes(pathOrHandle).Size);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Closes a file or directory handle; false for a handle that is unknown or already closed.
        /// </summary>
        public bool CloseHandle(string handle)
        {
            object item;
            if (handle == null || !handles.TryGetValue(handle, out item))
                return false;
            handles.Remove(handle);
            atEnd.Remove(handle);
            return Try(() => (item as IDisposable)?.Dispose());
        }

        public bool RemoveFile(string filePath)
        {
            return Try(() => client.DeleteFile(filePath));
        }

        public void Disconnect()
        {
            foreach (string handle in handles.Keys.ToList())
                CloseHandle(handle);
            if (client != null)
                client.Dispose();
            client = null;
        }

        private string AddHandle(object item)
        {
            string handle = "h" + (++nextHandle);
            handles[handle] = item;
            return handle;
        }

        private Stream FileOf(string handle)
        {
            return (Stream)handles[handle];
        }

        private static bool Try(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private sealed class TestScope : IDisposable
        {
            public void Dispose()
            {
                openedForTest = false;
            }
        }
    }
}
