namespace Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using Xunit;

    /// <summary>
    /// Starts the stand-in servers (stubs/BankServers) in this process, trusts their test CA through
    /// Mono's store in a folder of the test run's own (XDG_CONFIG_HOME), and points this process's web
    /// requests at the proxy: WebRequest's default proxy, and http_proxy/https_proxy for HttpClient.
    /// </summary>
    public class BankServersFixture : IDisposable
    {
        public BankServersFixture()
        {
            Folder = Path.Combine(Path.GetTempPath(), "bankservers-" + Guid.NewGuid().ToString("N"));
            Server = BankServers.Server.Start(0, Path.Combine(Folder, "data"));
            string config = Path.Combine(Folder, "config");
            Directory.CreateDirectory(config);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            using (Process certSync = Process.Start(new ProcessStartInfo("cert-sync", "--user \"" + Server.CaCertificatePath + "\"") { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                certSync.StandardOutput.ReadToEnd();
                certSync.WaitForExit();
            }
            string proxy = "http://127.0.0.1:" + Server.Port;
            WebRequest.DefaultWebProxy = new WebProxy(proxy);
            Environment.SetEnvironmentVariable("http_proxy", proxy);
            Environment.SetEnvironmentVariable("https_proxy", proxy);
        }

        public BankServers.Server Server { get; }

        /// <summary>
        /// The run's own folder: the server's data under data/, Mono's stores under config/.
        /// </summary>
        public string Folder { get; }

        public void Dispose()
        {
            Server.Dispose();
            Directory.Delete(Folder, true);
        }
    }

    [CollectionDefinition("BankServers")]
    public class BankServersCollection : ICollectionFixture<BankServersFixture>
    {
    }
}
