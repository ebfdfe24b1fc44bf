namespace Tests.CurrencyWebservice
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;

    /// <summary>
    /// The rate sources' stand-in (stubs/BankServers) in this process on 127.0.0.1, with made-up rates:
    /// its test CA trusted through Mono's store in a folder of this run (cert-sync --user), and the
    /// process's proxy pointed at it, as a run does with http_proxy/https_proxy.
    /// </summary>
    public sealed class RateServers : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "rateservers-" + Guid.NewGuid().ToString("N"));
        private readonly global::BankServers.Server server;

        public RateServers()
        {
            Directory.CreateDirectory(folder);
            StringBuilder rates = new StringBuilder()
                .AppendLine("# source,currency,unit,date,rate")
                .AppendLine("NO,USD,1,2020-03-03,9.2000")
                .AppendLine("NO,USD,1,2020-03-04,9.3214")
                .AppendLine("NO,SEK,100,2020-03-04,97.12")
                .AppendLine("DK,EUR,100,2020-03-04,746.61")
                .AppendLine("DK,USD,1,2020-03-04,6.6512")
                .AppendLine("DNBNO,USD,1,2020-03-04 15:00,9.35")
                .AppendLine("DNBNO,SEK,100,2020-03-04 15:00,97.5")
                .AppendLine("SE,USD,1,2020-03-04,9.5123")
                .AppendLine("SE,EUR,1,2020-03-04,10.6531");
            // The ECB job asks for a window of the last days, so its rates are dated back from today:
            // each day's USD rate is 1.1 plus a thousandth a day back.
            foreach (int day in Enumerable.Range(0, 8))
                rates.AppendLine("ECB,USD,1," + DateTime.Today.AddDays(-day).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "," + (1.1m + day / 1000m).ToString(CultureInfo.InvariantCulture));
            File.WriteAllText(Path.Combine(folder, "rates.csv"), rates.ToString());
            server = global::BankServers.Server.Start(0, folder);

            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(folder, "config"));
            using (Process certSync = Process.Start(new ProcessStartInfo("cert-sync", "--quiet --user \"" + server.CaCertificatePath + "\"") { UseShellExecute = false }))
                certSync.WaitForExit();
            string proxy = "http://127.0.0.1:" + server.Port;
            Environment.SetEnvironmentVariable("http_proxy", proxy);
            Environment.SetEnvironmentVariable("https_proxy", proxy);
            WebRequest.DefaultWebProxy = new WebProxy(proxy);
        }

        public void Dispose()
        {
            server.Dispose();
            Directory.Delete(folder, true);
        }
    }
}
