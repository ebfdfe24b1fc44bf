namespace Tests.DalrodexCommunicationSFTP
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;

    /// <summary>
    /// Debian's sshd on 127.0.0.1 and a free port, started by data/003_DalrodexCommunicationSFTP/sshd.sh with
    /// the chrooted test account in a folder of its own under /srv; stopped and removed when the tests are done.
    /// </summary>
    public class SshdServer : IDisposable
    {
        public const string User = "sftptest";
        public const string Password = "sftptest-pw";

        private readonly Process process;

        public SshdServer()
            : this(FreePort())
        {
        }

        /// <summary>
        /// On a given port (008's is fixed by the tests' App.config).
        /// </summary>
        protected SshdServer(int port)
        {
            Port = port;
            Base = "/srv/dalrodex-sftp-" + Port;
            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "003_DalrodexCommunicationSFTP", "sshd.sh");
            process = Process.Start(new ProcessStartInfo("bash", script + " " + Base + " " + Port) { UseShellExecute = false });
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port))
                        return;
                }
                catch (SocketException)
                {
                    if (process.HasExited)
                        throw new InvalidOperationException("sshd did not start (is openssh-server installed? run as root)");
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException("sshd did not listen on port " + Port);
        }

        public int Port { get; }

        public string Base { get; }

        /// <summary>
        /// A folder of the account's chroot: "in" or "out".
        /// </summary>
        public string Folder(string name)
        {
            return Path.Combine(Base, "root", name);
        }

        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit();
            Directory.Delete(Base, true);
        }
    }
}
