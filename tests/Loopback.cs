using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Tests
{
    /// <summary>A small HTTP server on 127.0.0.1 for the HTTP client's tests: answers each path with a handler and keeps what it was sent.</summary>
    public sealed class Loopback : IDisposable
    {
        public class Seen
        {
            public string Method, Path, Query, ContentType;
            public WebHeaderCollection Headers;
            public byte[] Body;
            public string Text => Encoding.UTF8.GetString(Body);
        }

        private readonly HttpListener Listener = new HttpListener();
        public readonly Dictionary<string, Action<HttpListenerResponse>> Routes = new Dictionary<string, Action<HttpListenerResponse>>();
        public readonly List<Seen> Requests = new List<Seen>();
        public string Url { get; }
        public Seen Last => Requests[Requests.Count - 1];

        public Loopback()
        {
            Url = "http://127.0.0.1:" + FreePort() + "/";
            Listener.Prefixes.Add(Url);
            Listener.Start();
            Task.Run(Serve);
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private async Task Serve()
        {
            while (Listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await Listener.GetContextAsync(); } catch { return; }
                var req = ctx.Request;
                var body = new MemoryStream();
                req.InputStream.CopyTo(body);
                var seen = new Seen
                {
                    Method = req.HttpMethod, Path = req.Url.AbsolutePath, Query = req.Url.Query,
                    ContentType = req.ContentType, Headers = (WebHeaderCollection)req.Headers, Body = body.ToArray(),
                };
                lock (Requests) Requests.Add(seen);
                Action<HttpListenerResponse> route;
                if (Routes.TryGetValue(seen.Path, out route)) route(ctx.Response);
                else ctx.Response.StatusCode = 404;
                ctx.Response.Close();
            }
        }

        public static void Write(HttpListenerResponse resp, byte[] bytes, string type = "text/html; charset=utf-8")
        {
            resp.ContentType = type;
            resp.ContentLength64 = bytes.Length;
            resp.OutputStream.Write(bytes, 0, bytes.Length);
        }

        public static void Write(HttpListenerResponse resp, string text) => Write(resp, Encoding.UTF8.GetBytes(text));

        public void Dispose() => Listener.Close();
    }
}
