// Stand-in for MSXML's COM class XMLHTTPRequest (the "Microsoft XML" type library), which has no
// COM behind it here. It keeps the members QUAMEREN.XmlConverter calls and does the request with
// HttpWebRequest: open names the method and address, setRequestHeader collects headers, send makes
// the call and waits for it (only synchronous use is kept), and responseText holds the answer's body.
// As with MSXML, an HTTP error status is no exception: its body is the response text.
namespace MSXML
{
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Text;

    public class XMLHTTPRequest
    {
        private readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        private string method;
        private string url;

        public string responseText { get; private set; }

        public void open(string bstrMethod, string bstrUrl, object varAsync = null, object bstrUser = null, object bstrPassword = null)
        {
            method = bstrMethod;
            url = bstrUrl;
            headers.Clear();
            responseText = null;
        }

        public void setRequestHeader(string bstrHeader, string bstrValue)
        {
            headers.Add(new KeyValuePair<string, string>(bstrHeader, bstrValue));
        }

        public void send(object varBody = null)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            foreach (KeyValuePair<string, string> header in headers)
            {
                if (string.Equals(header.Key, "Content-Type", System.StringComparison.OrdinalIgnoreCase))
                    request.ContentType = header.Value;
                else
                    request.Headers[header.Key] = header.Value;
            }
            if (varBody != null)
            {
                byte[] body = Encoding.UTF8.GetBytes(varBody.ToString());
                using (Stream stream = request.GetRequestStream())
                    stream.Write(body, 0, body.Length);
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                response = (HttpWebResponse)e.Response;
            }
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                responseText = reader.ReadToEnd();
        }
    }
}
