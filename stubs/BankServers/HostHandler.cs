// Part of the BankServers stand-in (the bank and rate servers, which can't be had here): the base of the
// handlers, each doing one server's work, and the request and response they are handed.
namespace BankServers
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Text;

    /// <summary>
    /// Does one server's work: registered by host name in Program.Handlers.
    /// </summary>
    public abstract class HostHandler
    {
        /// <summary>
        /// The proxy that routes to this handler: its data folder and its test CA.
        /// </summary>
        public Server Server { get; internal set; }

        public abstract void Handle(Request request, Response response);
    }

    public class Request
    {
        public string Method { get; internal set; }

        public string Host { get; internal set; }

        /// <summary>
        /// The path with its query, e.g. "/services/CorporateFileService?wsdl".
        /// </summary>
        public string Path { get; internal set; }

        public bool Https { get; internal set; }

        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public byte[] Body { get; internal set; }

        public IPAddress RemoteAddress { get; internal set; }

        public string BodyText
        {
            get { return Encoding.UTF8.GetString(Body).TrimStart('\uFEFF'); }
        }

        public string Header(string name)
        {
            string value;
            return Headers.TryGetValue(name, out value) ? value : null;
        }
    }

    public class Response
    {
        public int Status { get; set; } = 200;

        public string ContentType { get; set; } = "text/xml; charset=utf-8";

        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public byte[] Body { get; set; } = new byte[0];

        public void Text(string text)
        {
            Body = new UTF8Encoding(false).GetBytes(text);
        }
    }
}
