using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Tests
{
    /// <summary>Admin calls on loopback to the stand-in sites' world (stubs/sites).</summary>
    public static class Sites
    {
        static string Call(string path, string body = "")
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8, Proxy = null })
                return client.UploadString("http://127.0.0.1/_admin/" + path, body);
        }

        /// <summary>Merges a patch into the world (null removes a key).</summary>
        public static void Merge(string json) => Call("merge", json);

        public static void Reset() => Call("reset");

        public static JObject World() => JObject.Parse(Call("world"));
    }
}
