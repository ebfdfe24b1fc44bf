namespace Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net.Sockets;
    using System.Threading;
    using Xunit;

    /// <summary>
    /// Debian's OpenSSH sshd on 127.0.0.1:Port with its own config and host key, and a test account whose
    /// SFTP root is the chroot folder Root (in/ and out/ inside, the account's own). Runs as root (as CI
    /// does): it adds the account and removes it, with the folders, when disposed.
    /// </summary>
    public class SshdFixture : IDisposable
    {
        /// <summary>
        /// The port of the tests' App.config (TelveVik.SftpPort), so 008's setting points at this server.
        /// </summary>
        public const int Port = 2228;

        public const string Password = "sftp-secret";

        private readonly string folder = Path.Combine(Path.GetTempPath(), "sshd-" + Guid.NewGuid().ToString("N"));
        private readonly Process sshd;

        public SshdFixture()
        {
            // The chroot and each folder above it must be root's and writable by root alone, so not under /tmp.
            UserName = "sftp" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Root = "/srv/" + UserName;
            Directory.CreateDirectory(Path.Combine(folder, "authorized_keys"));
            Directory.CreateDirectory("/run/sshd");
            Run("ssh-keygen", "-q -t ed25519 -N \"\" -f \"" + Path.Combine(folder, "host_key") + "\"");
            Run("useradd", "-M -d / -s /usr/sbin/nologin " + UserName);
            Run("chpasswd", null, UserName + ":" + Password + "\n");
            foreach (string sub in new[] { "in", "out" })
            {
                Directory.CreateDirectory(Path.Combine(Root, sub));
                Run("chown", UserName + " \"" + Path.Combine(Root, sub) + "\"");
            }
            string config = Path.Combine(folder, "sshd_config");
            File.WriteAllText(config, string.Join("\n",
                "ListenAddress 127.0.0.1",
                "Port " + Port,
                "HostKey " + Path.Combine(folder, "host_key"),
                "PidFile " + Path.Combine(folder, "sshd.pid"),
                "AuthorizedKeysFile " + Path.Combine(folder, "authorized_keys") + "/%u",
                "StrictModes no",
                "UsePAM no",
                "PasswordAuthentication yes",
                "Subsystem sftp internal-sftp",
                "Match User " + UserName,
                "    ChrootDirectory " + Root,
                "    ForceCommand internal-sftp",
                ""));
            // Its log goes to a file: a session outlives the server and would hold a pipe open.
            sshd = Process.Start(new ProcessStartInfo("/usr/sbin/sshd", "-D -E \"" + Path.Combine(folder, "sshd.log") + "\" -f \"" + config + "\"") { UseShellExecute = false });
            for (int tries = 0; ; tries++)
            {
                try
                {
                    using (TcpClient client = new TcpClient("127.0.0.1", Port))
                        break;
                }
                catch (SocketException) when (tries < 50 && !sshd.HasExited)
                {
                    Thread.Sleep(100);
                }
                catch (SocketException)
                {
                    string log = File.ReadAllText(Path.Combine(folder, "sshd.log"));
                    Dispose();
                    throw new InvalidOperationException("sshd did not start: " + log);
                }
            }
        }

        /// <summary>
        /// The test account, made for this run.
        /// </summary>
        public string UserName { get; }

        /// <summary>
        /// The account's SFTP root on this machine: "/" of its session, with in/ and out/.
        /// </summary>
        public string Root { get; }

        /// <summary>
        /// Lets the public key log in as the test account: an OpenSSH line, or an RFC 4716 block, converted.
        /// </summary>
        public void Authorize(string publicKey)
        {
            string file = Path.Combine(folder, "authorized_keys", UserName);
            if (publicKey.StartsWith("---- BEGIN SSH2 PUBLIC KEY"))
            {
                File.WriteAllText(file, publicKey);
                publicKey = Run("ssh-keygen", "-i -m RFC4716 -f \"" + file + "\"");
            }
            File.WriteAllText(file, publicKey);
        }

        public void Dispose()
        {
            if (!sshd.HasExited)
                sshd.Kill();
            sshd.WaitForExit();
            Run("userdel", "-f " + UserName);
            Directory.Delete(Root, true);
            Directory.Delete(folder, true);
        }

        private static string Run(string program, string arguments, string input = null)
        {
            ProcessStartInfo start = new ProcessStartInfo(program, arguments ?? "") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            using (Process process = Process.Start(start))
            {
                process.StandardInput.Write(input ?? "");
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }

    [CollectionDefinition("Sshd")]
    public class SshdCollection : ICollectionFixture<SshdFixture>
    {
    }
}
