// Stand-in for the UnifiedIODotNET device I/O library, which this machine lacks.
// It speaks plain HTTP to the device's embedded web server at the address it is given;
// an "IP_<host>" printer port names that host, and no print queue resolves here.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace HPUIODataProvider.UIOResources.UnifiedIODotNET
{
    public enum StreamType { Statistics, HTTPS }

    public class Address
    {
        readonly string host;

        Address(string host) { this.host = host; }

        public static Address CreateAddressFromIPAddress(string ipAddress)
        {
            return Uri.CheckHostName(ipAddress.Split(':')[0]) == UriHostNameType.Unknown ? null : new Address(ipAddress);
        }

        public static Address CreateAddressFromPortName(string portName)
        {
            return portName != null && portName.StartsWith("IP_") ? CreateAddressFromIPAddress(portName.Substring(3)) : null;
        }

        public static Address CreateAddressFromQueueName(string queueName) { return null; }

        public HTTPRequest CreateHTTPRequest(StreamType streamType = StreamType.Statistics) { return new HTTPRequest(host); }

        public HTTPRequest CreateHTTPRequestEx(StreamType streamType) { return CreateHTTPRequest(streamType); }
    }

    public class HTTPRequest : IDisposable
    {
        readonly string host;
        string method = "GET", contentType, uri = "/", userName, password, content;
        readonly WebHeaderCollection headers = new WebHeaderCollection();

        internal HTTPRequest(string host) { this.host = host; }

        public void SetMethod(string value) { method = value; }
        public void SetContentType(string value) { contentType = value; }
        public void SetURI(string value) { uri = value; }
        public void SetHeader(string name, string value) { headers[name.Replace(" ", "")] = value; }
        public void SetUserName(string value) { userName = value; }
        public void SetPassword(string value) { password = value; }
        public void SetContent(string value) { content = value; }

        /// <summary>Null when the device does not answer.</summary>
        public HTTPResponse GetResponse()
        {
            var request = (HttpWebRequest)WebRequest.Create("http://" + host + uri);
            request.Method = method;
            request.Headers.Add(headers);
            if (contentType != null) request.ContentType = contentType;
            if (userName != null) request.Credentials = new NetworkCredential(userName, password);
            try
            {
                if (content != null)
                {
                    byte[] body = Encoding.UTF8.GetBytes(content);
                    using (Stream stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
                }
                return new HTTPResponse((HttpWebResponse)request.GetResponse());
            }
            catch (WebException e) when (e.Response != null)
            {
                return new HTTPResponse((HttpWebResponse)e.Response);
            }
            catch (WebException)
            {
                return null;
            }
        }

        public void Dispose() { }
    }

    public class HTTPResponse : IDisposable
    {
        readonly HttpWebResponse response;

        internal HTTPResponse(HttpWebResponse response) { this.response = response; }

        public int GetStatusCode() { return (int)response.StatusCode; }

        public string GetContent()
        {
            using (var reader = new StreamReader(response.GetResponseStream())) return reader.ReadToEnd();
        }

        public void Dispose() { response.Close(); }
    }
}
