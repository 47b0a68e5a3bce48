using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Base;
using CefSharp;

namespace AppBase.CefExt {

    /// <summary>
    /// 浏览器Cookie工具: 每个缓存目录一个RequestContext, 与TCookies互相转换
    /// </summary>
    public static class CefCookie {

        private static Dictionary<string, IRequestContext> Contexts = new Dictionary<string, IRequestContext>();

        public static IRequestContext GetRequestContext(string rcPath) {
            string path = Path.GetFullPath(rcPath);
            lock (Contexts) {
                if (!Contexts.ContainsKey(path)) {
                    Directory.CreateDirectory(path);
                    Contexts[path] = new RequestContext(new RequestContextSettings { CachePath = path, PersistSessionCookies = true });
                }
                return Contexts[path];
            }
        }

        public static async Task<TCookies> GetAllCookies(ICookieManager cm) {
            return ToCookies(await cm.VisitAllCookiesAsync());
        }

        public static async Task<TCookies> GetUrlCookies(ICookieManager cm, string url) {
            return ToCookies(await cm.VisitUrlCookiesAsync(url, true));
        }

        public static void SetCookieContainer(ICookieManager cm, TCookies cookies) {
            foreach (var cookie in cookies.CookieList) {
                if (string.IsNullOrEmpty(cookie.Domain)) continue;
                var path = string.IsNullOrEmpty(cookie.Path) ? "/" : cookie.Path;
                var url = "https://" + cookie.Domain.TrimStart('.') + path;
                cm.SetCookie(url, new Cookie { Name = cookie.Name, Value = cookie.Value, Domain = cookie.Domain, Path = path, Expires = cookie.Expires });
            }
        }

        public static void SetCookieContainer(string rcPath, TCookies cookies) {
            SetCookieContainer(GetRequestContext(rcPath).GetCookieManager(null), cookies);
        }

        public static void DeleteAllCookies(string rcPath) {
            GetRequestContext(rcPath).GetCookieManager(null).DeleteCookies(string.Empty, string.Empty);
        }

        public static TCookie ToCookie(Cookie cookie) {
            return new TCookie { Name = cookie.Name, Value = cookie.Value, Domain = cookie.Domain, Path = cookie.Path, Expires = cookie.Expires };
        }

        private static TCookies ToCookies(List<Cookie> list) {
            var cookies = new TCookies();
            list.ForEach(c => cookies.SetCookie(ToCookie(c)));
            return cookies;
        }
    }
}
