// Part of the BankServers stand-in (the bank and rate servers, which can't be had here): the HTTP(S)
// proxy that ends CONNECT tunnels with its test CA and routes each request by host to a handler.
namespace BankServers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.Security;
    using System.Net.Sockets;
    using System.Security.Authentication;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// The proxy: plain requests and CONNECT tunnels, ended here and routed by host to the handlers.
    /// </summary>
    public class Server : IDisposable
    {
        private readonly TcpListener listener;
        private readonly Dictionary<string, HostHandler> handlers;

        private Server(int port, string dataFolder)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(DataFolder);
            Ca = new CertificateAuthority(DataFolder);
            handlers = Program.Handlers();
            foreach (HostHandler handler in handlers.Values)
                handler.Server = this;
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public string DataFolder { get; }

        public CertificateAuthority Ca { get; }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public string CaCertificatePath
        {
            get { return Ca.CertificatePath; }
        }

        /// <summary>
        /// Starts the proxy on 127.0.0.1 (port 0: any free port) with its data in the given folder.
        /// </summary>
        public static Server Start(int port, string dataFolder)
        {
            Server server = new Server(port, dataFolder);
            server.listener.Start();
            new Thread(server.Accept) { IsBackground = true }.Start();
            return server;
        }

        public void Dispose()
        {
            listener.Stop();
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    Stream stream = client.GetStream();
                    IPAddress remote = ((IPEndPoint)client.Client.RemoteEndPoint).Address;
                    bool https = false;
                    string tunnelHost = null;
                    while (true)
                    {
                        string requestLine = ReadLine(stream);
                        if (string.IsNullOrEmpty(requestLine))
                            return;
                        string[] parts = requestLine.Split(' ');
                        Request request = new Request { Method = parts[0], RemoteAddress = remote, Https = https };
                        for (string line = ReadLine(stream); !string.IsNullOrEmpty(line); line = ReadLine(stream))
                        {
                            int colon = line.IndexOf(':');
                            if (colon > 0)
                                request.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                        }
                        if (request.Method == "CONNECT")
                        {
                            // Only the host of the CONNECT target is kept, and the tunnel is
                            // always ended here with TLS whatever its port, where a real proxy
                            // relays the tunnel's bytes to that host unread.
                            tunnelHost = parts[1].Split(':')[0];
                            Write(stream, "HTTP/1.1 200 Connection established\r\n\r\n");
                            SslStream ssl = new SslStream(stream, false);
                            // Only TLS 1.2 is offered; a client limited to another version fails
                            // the handshake, and the AuthenticationException drops the connection.
                            ssl.AuthenticateAsServer(Ca.ServerCertificate(tunnelHost), false, SslProtocols.Tls12, false);
                            stream = ssl;
                            https = true;
                            continue;
                        }
                        string target = parts[1];
                        if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || target.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                        {
                            Uri uri = new Uri(target);
                            request.Host = uri.Host;
                            request.Path = uri.PathAndQuery;
                        }
                        else
                        {
                            request.Host = tunnelHost ?? (request.Header("Host") ?? "").Split(':')[0];
                            request.Path = target;
                        }
                        if (string.Equals(request.Header("Expect"), "100-continue", StringComparison.OrdinalIgnoreCase))
                            Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                        request.Body = ReadBody(stream, request);
                        Response response = Dispatch(request);
                        StringBuilder head = new StringBuilder();
                        // The reason phrase is the HttpStatusCode name, so 404 goes out as "404
                        // NotFound" rather than the usual "Not Found", and 502 as "BadGateway".
                        head.Append("HTTP/1.1 ").Append(response.Status).Append(' ').Append(((HttpStatusCode)response.Status).ToString()).Append("\r\n");
                        head.Append("Content-Type: ").Append(response.ContentType).Append("\r\n");
                        head.Append("Content-Length: ").Append(response.Body.Length).Append("\r\n");
                        foreach (KeyValuePair<string, string> header in response.Headers)
                            head.Append(header.Key).Append(": ").Append(header.Value).Append("\r\n");
                        Write(stream, head.Append("\r\n").ToString());
                        stream.Write(response.Body, 0, response.Body.Length);
                        stream.Flush();
                        if (string.Equals(request.Header("Connection"), "close", StringComparison.OrdinalIgnoreCase) || string.Equals(request.Header("Proxy-Connection"), "close", StringComparison.OrdinalIgnoreCase))
                            return;
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is AuthenticationException || ex is SocketException || ex is ObjectDisposedException)
            {
            }
        }

        private Response Dispatch(Request request)
        {
            Response response = new Response();
            HostHandler handler;
            // A host without a handler gets a 502 from the proxy itself, where a real proxy would
            // forward the request to that host.
            if (!handlers.TryGetValue(request.Host, out handler))
            {
                response.Status = 502;
                response.ContentType = "text/plain";
                response.Text("No stand-in for " + request.Host + "\n");
                return response;
            }
            try
            {
                handler.Handle(request, response);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(request.Host + request.Path + ": " + ex);
                response.Status = 500;
                response.ContentType = "text/plain";
                response.Text(ex.Message + "\n");
            }
            return response;
        }

        private static byte[] ReadBody(Stream stream, Request request)
        {
            MemoryStream body = new MemoryStream();
            if (string.Equals(request.Header("Transfer-Encoding"), "chunked", StringComparison.OrdinalIgnoreCase))
            {
                for (int size = Convert.ToInt32(ReadLine(stream).Split(';')[0].Trim(), 16); size > 0; size = Convert.ToInt32(ReadLine(stream).Split(';')[0].Trim(), 16))
                {
                    Copy(stream, body, size);
                    ReadLine(stream);
                }
                while (!string.IsNullOrEmpty(ReadLine(stream)))
                {
                }
            }
            else if (request.Header("Content-Length") != null)
            {
                Copy(stream, body, long.Parse(request.Header("Content-Length")));
            }
            return body.ToArray();
        }

        private static void Copy(Stream from, Stream to, long count)
        {
            byte[] buffer = new byte[8192];
            while (count > 0)
            {
                int read = from.Read(buffer, 0, (int)Math.Min(buffer.Length, count));
                if (read <= 0)
                    throw new IOException("The connection closed inside a request body.");
                to.Write(buffer, 0, read);
                count -= read;
            }
        }

        /// <summary>
        /// Reads one header line byte by byte, so that the body behind it stays in the stream.
        /// </summary>
        private static string ReadLine(Stream stream)
        {
            List<byte> line = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
                line.Add((byte)b);
            if (b < 0 && line.Count == 0)
                return null;
            return Encoding.ASCII.GetString(line.ToArray()).TrimEnd('\r');
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
