using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Base
{
    public static class JsonExt
    {
        private static JToken Child(JToken token, string key)
        {
            var child = (token as JObject)?[key];
            return child == null || child.Type == JTokenType.Null ? null : child;
        }

        public static T GetValue<T>(this JToken token, string key, T def = default(T))
        {
            var child = Child(token, key);
            if (child == null)
            {
                return def;
            }
            try
            {
                return child.ToObject<T>();
            }
            catch (Exception)
            {
                return def;
            }
        }

        public static IEnumerable<JToken> GetChild(this JToken token, string key)
        {
            return CheckNull(Child(token, key));
        }

        public static IEnumerable<JToken> CheckNull(this JToken token)
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                return Enumerable.Empty<JToken>();
            }
            return token.Children();
        }

        /// <summary>反序列化, 失败时按throwError抛出或返回默认值</summary>
        public static T Deserialize<T>(string json, bool throwError)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception ex)
            {
                if (throwError)
                {
                    throw;
                }
                GLogger.Exception(ex.ToString());
                return default(T);
            }
        }
    }
}
