using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RestSharp;

namespace Base
{
    public class TCookie
    {
        public string Name;
        public string Value;
        public string Domain;
        public string Path;
        public DateTime? Expires;

        public static TCookie FromCookie(RestResponseCookie cookie)
        {
            return new TCookie
            {
                Name = cookie.Name,
                Value = cookie.Value,
                Domain = cookie.Domain,
                Path = cookie.Path,
                Expires = cookie.Expires == DateTime.MinValue ? (DateTime?)null : cookie.Expires,
            };
        }
    }

    public class TCookies
    {
        public List<TCookie> CookieList = new List<TCookie>();

        [JsonIgnore]
        public bool HasCookie => CookieList.Count > 0;

        /// <summary>设置cookie, 替换同名同域的旧值</summary>
        public void SetCookie(TCookie cookie)
        {
            CookieList.RemoveAll(o => o.Name == cookie.Name && (o.Domain ?? "") == (cookie.Domain ?? ""));
            CookieList.Add(cookie);
        }

        public string GetValue(string name)
        {
            var cookie = CookieList.FindLast(o => o.Name == name);
            return cookie == null ? string.Empty : cookie.Value;
        }

        /// <summary>取出属于某个域名(如 .1688.com)的cookie</summary>
        public TCookies Filter(string domain)
        {
            var cookies = new TCookies();
            string suffix = "." + domain.TrimStart('.');
            foreach (var cookie in CookieList)
            {
                if (("." + (cookie.Domain ?? "").TrimStart('.')).EndsWith(suffix))
                {
                    cookies.SetCookie(cookie);
                }
            }
            return cookies;
        }

        public void Merge(TCookies cookies)
        {
            cookies?.CookieList.ForEach(SetCookie);
        }

        /// <summary>存入数据库的文本</summary>
        public string GetEnt()
        {
            return JsonConvert.SerializeObject(CookieList);
        }

        public static TCookies FromEnt(string ent)
        {
            var list = string.IsNullOrEmpty(ent) ? null : JsonExt.Deserialize<List<TCookie>>(ent, false);
            return new TCookies { CookieList = list ?? new List<TCookie>() };
        }
    }
}
