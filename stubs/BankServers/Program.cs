// Stand-in for the bank and rate servers that the project calls at fixed addresses (rate sources, bank
// web services, icanhazip.com), which can't be had here. It is the HTTP(S) proxy a run points at
// (http_proxy/https_proxy): it answers plain requests, terminates "CONNECT host:443" with a certificate
// for that host issued by its own test CA, and routes each request by host to the handler that does
// that server's work. Trust the CA through Mono's store in a folder the run owns:
//   mono BankServers.exe 8888 /tmp/bankservers &
//   XDG_CONFIG_HOME=/tmp/bankservers/config cert-sync --user /tmp/bankservers/ca.crt
namespace BankServers
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    public static class Program
    {
        /// <summary>
        /// The servers this stand-in plays, by host name: one line each.
        /// </summary>
        public static Dictionary<string, HostHandler> Handlers()
        {
            return new Dictionary<string, HostHandler>(StringComparer.OrdinalIgnoreCase)
            {
                { "icanhazip.com", new PublicIpHandler() },
                { "filetransfer.nordea.com", new NordeaHandler() },
                { "ws.ebridge.prod.nordea.com", new NordeaHandler() },
                { "data.norges-bank.no", new NorgesBankHandler() },
                { "www.nationalbanken.dk", new NationalbankenHandler() },
                { "sdw-wsrest.ecb.europa.eu", new EcbHandler() },
                { "www.dnb.no", new DnbHandler() },
                { "swea.riksbank.se", new RiksbankHandler() },
                { "businessws.danskebank.com", new DanskeBankPkiHandler() },
            };
        }

        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: BankServers.exe <port> <data folder>");
                return 2;
            }
            Server server = Server.Start(int.Parse(args[0]), args[1]);
            Console.WriteLine("proxy on 127.0.0.1:" + server.Port + ", CA certificate " + server.CaCertificatePath);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
