using System;
using System.Threading.Tasks;
using Base;
using CefSharp;

namespace AppBase.CefExt
{
    public static class CefCookie
    {
        public static IRequestContext GetRequestContext(string rcPath)
        {
            throw new NotImplementedException("issue 5: Embedded browser");
        }

        public static Task<TCookies> GetAllCookies(ICookieManager cm)
        {
            throw new NotImplementedException("issue 5: Embedded browser");
        }

        public static Task<TCookies> GetUrlCookies(ICookieManager cm, string url)
        {
            throw new NotImplementedException("issue 5: Embedded browser");
        }

        public static void SetCookieContainer(ICookieManager cm, TCookies cookies)
        {
            throw new NotImplementedException("issue 5: Embedded browser");
        }

        public static void SetCookieContainer(string rcPath, TCookies cookies)
        {
            throw new NotImplementedException("issue 5: Embedded browser");
        }

        public static void DeleteAllCookies(string rcPath)
        {
            throw new NotImplementedException("issue 5: Embedded browser");
        }

        public static TCookie ToCookie(Cookie cookie)
        {
            throw new NotImplementedException("issue 5: Embedded browser");
        }
    }
}
