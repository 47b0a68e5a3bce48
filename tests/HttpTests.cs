using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Base;
using Base.Http;
using Xunit;

namespace Tests
{
    [Collection("Host")]
    public class HttpTests
    {
        static readonly byte[] Png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 1, 2, 3 };

        [Fact]
        public Task GetSendsCookiesAndHeadersAndKeepsResponseCookies() => Host.Run(async () =>
        {
            using (var site = new Loopback())
            {
                site.Routes["/page"] = r => { r.AppendHeader("Set-Cookie", "sid=abc; Path=/"); Loopback.Write(r, "hello"); };
                var http = new LightHttp(site.Url + "page");
                var cookies = new TCookies();
                cookies.SetCookie(new TCookie { Name = "b", Value = "2" });
                http.SetCookies(cookies);
                http.SetCookie("a", "1");
                http.AddHeader("X-Test", "v");
                http.SetRefer("http://example.invalid/ref");
                http.AddQueryString("q=1&r=2");
                TCookies got = null;
                http.OnRespCookie = c => got = c;
                string finished = null;

                Assert.Equal("hello", await http.DoGet(s => finished = s));
                Assert.Equal("hello", finished);
                var seen = site.Last;
                Assert.Equal("GET", seen.Method);
                Assert.Equal("?q=1&r=2", seen.Query);
                Assert.Contains("a=1", seen.Headers["Cookie"]);
                Assert.Contains("b=2", seen.Headers["Cookie"]);
                Assert.Equal("v", seen.Headers["X-Test"]);
                Assert.Equal("http://example.invalid/ref", seen.Headers["Referer"]);
                Assert.Equal(LightHttp.UserAgent_Win, seen.Headers["User-Agent"]);
                Assert.Equal(HttpStatusCode.OK, http.StatusCode);
                Assert.Equal("abc", http.RespCookies.GetValue("sid"));
                Assert.Same(http.RespCookies, got);

                site.Routes["/page"] = r => { r.AppendHeader("Set-Cookie", "sid=def; Path=/"); Loopback.Write(r, "again"); };
                Assert.Equal("again", await http.DoGet());
                Assert.Equal("def", http.RespCookies.GetValue("sid"));
            }
        });

        [Fact]
        public Task PostsBodiesFormsFilesAndDeletes() => Host.Run(async () =>
        {
            using (var site = new Loopback())
            {
                site.Routes["/api"] = r => Loopback.Write(r, "done");

                Assert.Equal("done", await new LightHttp(site.Url + "api").DoPost("raw body"));
                Assert.Equal("POST", site.Last.Method);
                Assert.Equal("raw body", site.Last.Text);
                Assert.StartsWith(LightHttp.MimeType_Json, site.Last.ContentType);

                await new LightHttp(site.Url + "api").DoPostJson(new Dictionary<string, object> { { "n", 3 }, { "s", "x" } });
                var json = Newtonsoft.Json.Linq.JObject.Parse(site.Last.Text);
                Assert.Equal(3, json.GetValue<int>("n"));
                Assert.Equal("x", json.GetValue<string>("s"));

                await new LightHttp(site.Url + "api").DoPostForm(new Dictionary<string, object> { { "a", 1 }, { "b", "two" }, { "c", "x&y=1+中 z" } });
                Assert.Equal("a=1&b=two&c=x%26y%3D1%2B%E4%B8%AD+z", site.Last.Text);
                Assert.StartsWith(LightHttp.MimeType_Form, site.Last.ContentType);

                await new LightHttp(site.Url + "api").DoPostFile(new Dictionary<string, object> { { "k", "v" } }, new List<FileItem> { new FileItem("pic", Png) });
                string text = site.Last.Text;
                Assert.StartsWith("multipart/form-data", site.Last.ContentType);
                Assert.Contains("name=\"k\"\r\nContent-Type:text/plain\r\n\r\nv", text);
                Assert.Contains("name=\"pic.png\";filename=\"pic.png\"\r\nContent-Type:image/png", text);
                Assert.True(Contains(site.Last.Body, Png));

                Assert.Equal("done", await new LightHttp(site.Url + "api").DoDelete());
                Assert.Equal("DELETE", site.Last.Method);
            }
        });

        [Fact]
        public Task GetsRawBytesAndDownloadsFiles() => Host.Run(async () =>
        {
            using (var site = new Loopback())
            {
                site.Routes["/img"] = r => Loopback.Write(r, Png, "image/png");
                byte[] seen = null;
                Assert.Equal(Png, await new LightHttp(site.Url + "img").DoGetRaw(b => seen = b));
                Assert.Equal(Png, seen);

                string path = Path.Combine(Path.GetTempPath(), "lighthttp-" + Loopback.FreePort() + ".png");
                var done = new TaskCompletionSource<string>();
                new LightHttp(site.Url + "img").DoDownloadFile(path, null, err => done.SetResult(err));
                Assert.Null(await done.Task);
                Assert.Equal(Png, File.ReadAllBytes(path));
                File.Delete(path);

                var failed = new TaskCompletionSource<string>();
                new LightHttp(site.Url + "missing").DoDownloadFile(path, null, err => failed.SetResult(err));
                Assert.Contains("404", await failed.Task);
            }
        });

        [Fact]
        public Task FailedRequestsTellStatusAndError() => Host.Run(async () =>
        {
            using (var site = new Loopback())
            {
                var missing = new LightHttp(site.Url + "missing");
                await missing.DoGet();
                Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
            }
            var refused = new LightHttp("http://127.0.0.1:" + Loopback.FreePort() + "/");
            Assert.Equal(string.Empty, await refused.DoGet());
            Assert.NotEqual(HttpStatusCode.OK, refused.StatusCode);
            Assert.NotEmpty(refused.ErrorMessage);
        });

        static bool Contains(byte[] haystack, byte[] needle) =>
            Enumerable.Range(0, haystack.Length - needle.Length + 1).Any(i => haystack.Skip(i).Take(needle.Length).SequenceEqual(needle));
    }
}
