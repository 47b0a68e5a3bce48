/*
 * Wraps one RestSharp client and one reusable request for a single target URL. The constructor
 * sets defaults, and the setter methods add headers, cookies, query strings and files to the
 * shared Request. Each Do* method picks the HTTP method and body, then hands off to ExecuteTask,
 * which sends the request, retries timeout-like failures and raises the cookie and completion
 * callbacks. The response accessors read whatever Response the last send left. RespCookies and
 * RespHeaders read Response directly, so use them only after a request has run.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Base.Http
{
    public class LightHttp
    {
        public static readonly string Blank_Url = "about::blank";
        public static readonly string UserAgent_Win = "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/63.0.3239.132 Safari/537.36";
        public static readonly string UserAgent_Mobile = "Mozilla/5.0 (iPhone; CPU iPhone OS 10_3 like Mac OS X) AppleWebKit/602.1.50 (KHTML, like Gecko) CriOS/56.0.2924.75 Mobile/14E5239e Safari/602.1";
        /// <summary>
        /// Timeout presets in milliseconds (10, 30 and 60 seconds), meant for SetTimeOut or
        /// SetRWTimeOut.
        /// </summary>
        public static readonly int HTTP_TIME_OUT_LEVEL_1 = 1000 * 10;
        public static readonly int HTTP_TIME_OUT_LEVEL_2 = 1000 * 30;
        public static readonly int HTTP_TIME_OUT_LEVEL_3 = 1000 * 60;

        public static readonly string MimeType_Json = "application/json";
        public static readonly string MimeType_Form = "application/x-www-form-urlencoded";
        public static readonly string MimeType_Form_UTF8 = "application/x-www-form-urlencoded; charset=UTF-8";

        public static readonly string MimeType_Text = "text/html";
        private RestClient Client;
        private RestRequest Request;
        private IRestResponse Response;
        /// <summary>
        /// Retries left for timeout-like failures. ExecuteTask decrements it and never resets it,
        /// so every request sent through this instance shares the same budget of 4.
        /// </summary>
        public int RetryTime = 4;
        public ILogger Logger = GLogger.Logger;
        public string TargetUrl { get; private set; }
        /// <summary>
        /// Set only by SetProxy(string) and read only when logging failures.
        /// </summary>
        public string TargetProxy = string.Empty;
        public delegate void Action_1(string ret);
        public Action_1 OnFinishHook;
        public delegate void Action_2(TCookies cookies);
        public Action_2 OnRespCookie;
        /// <summary>
        /// Cache for RespCookies, built on first read. ExecuteTask clears it before each send so
        /// cookies from an earlier response are not returned.
        /// </summary>
        private TCookies _RespCookies = null;
        public TCookies RespCookies
        {
            get
            {
                if (_RespCookies == null)
                {
                    _RespCookies = new TCookies();
                    foreach (var item in Response.Cookies)
                    {
                        var cookie = TCookie.FromCookie(item);
                        _RespCookies.SetCookie(cookie);
                    }
                }
                return _RespCookies;
            }
        }
        /// <summary>
        /// Cache for RespHeaders with the same lifetime as _RespCookies; each header value is
        /// stored as its string form.
        /// </summary>
        private Dictionary<string, string> _RespHeaders = null;
        public Dictionary<string, string> RespHeaders
        {
            get
            {
                if (_RespHeaders == null)
                {
                    _RespHeaders = new Dictionary<string, string>();
                    foreach (var item in Response.Headers)
                    {
                        _RespHeaders.Add(item.Name, item.Value.ToString());
                    }
                }
                return _RespHeaders;
            }
        }
        public string RespUri
        {
            get
            {
                if (Response == null || null == Response.ResponseUri)
                {
                    return string.Empty;
                }
                return Response.ResponseUri.ToString();
            }
        }
        public string ErrorMessage
        {
            get
            {
                if (Response == null || Response.ErrorMessage == null)
                {
                    return string.Empty;
                }
                return Response.ErrorMessage;
            }
        }
        /// <summary>
        /// Returns ExpectationFailed before any response exists, so callers can compare against OK
        /// without a null check.
        /// </summary>
        public HttpStatusCode StatusCode
        {
            get
            {
                return (Response == null ? HttpStatusCode.ExpectationFailed : Response.StatusCode);
            }
        }
        public string Content
        {
            get
            {
                return (Response == null ? string.Empty : Response.Content);
            }
        }

        public byte[] RawData
        {
            get
            {
                return (Response == null ? null : Response.RawBytes);
            }
        }

        /// <summary>
        /// Runs once per process and changes process-wide settings: up to 512 connections per
        /// endpoint and no caching for every HttpWebRequest, not only the ones made here.
        /// </summary>
        static LightHttp()
        {
            ServicePointManager.DefaultConnectionLimit = 512;
            HttpWebRequest.DefaultCachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);
        }

        public LightHttp(string url)
        {
            TargetUrl = url.StartsWith("//") ? "https:" + url : url;
            Client = new RestClient(TargetUrl);
            Client.CookieContainer = new CookieContainer();
            Client.CookieContainer.PerDomainCapacity = 256;
            Client.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
            // With KeepAlive off, each request opens a fresh connection.
            Client.ConfigureWebRequest(r => { r.KeepAlive = false; });

            // A WebProxy with no address; SetProxy replaces it.
            Client.Proxy = new WebProxy();

            //common request
            Request = new RestRequest();
            // Default of 4444 ms for both the overall and the read/write timeout; SetTimeOut and
            // SetRWTimeOut override them.
            Request.Timeout = 4444;
            Request.ReadWriteTimeout = 4444;
            SetUserAgent(UserAgent_Win);
            SetEncoding(System.Text.Encoding.UTF8);
            // The JSON Content-Type is added here as a header parameter, so every request starts
            // with it unless RemoveHeader("Content-Type") is called.
            SetContentType(MimeType_Json);
        }
        public void SetProxy(WebProxy proxy)
        {
            Client.Proxy = proxy;
        }
        public void SetProxy(string addr, string acc = null, string pwd = null)
        {
            // An empty address leaves both the current proxy and TargetProxy unchanged.
            if (string.IsNullOrEmpty(addr))
            {
                return;
            }
            Client.Proxy = (new WebProxy(addr));
            // Credentials are attached only when an account is given; a null password is accepted.
            if (acc != null)
            {
                Client.Proxy.Credentials = new NetworkCredential { UserName = acc, Password = pwd };
            }
            TargetProxy = addr;
        }
        public void SetEncoding(System.Text.Encoding coding)
        {
            Client.Encoding = coding;
        }
        public void SetUserAgent(string userAgent)
        {
            Client.UserAgent = userAgent;
        }
        public void SetTimeOut(int timeOut)
        {
            Request.Timeout = timeOut;
        }
        public void SetRWTimeOut(int rwTimeOut)
        {
            Request.ReadWriteTimeout = rwTimeOut;
        }
        public void AddHeader(string name, string value)
        {
            // Empty names or values are dropped without notice, so SetRefer(null) or
            // SetContentType("") adds nothing.
            if (string.IsNullOrEmpty(name))
                return;
            if (string.IsNullOrEmpty(value))
                return;
            Request.AddHeader(name, value);
        }
        public void RemoveHeader(string header)
        {
            // Removes every header with exactly this name. The i-- after RemoveAt re-checks the
            // same index, which now holds the next parameter; without it, adjacent matches would
            // be skipped.
            for (int i = 0; i < Request.Parameters.Count; i++)
            {
                var n_param = Request.Parameters[i];
                if (n_param.Type == ParameterType.HttpHeader && n_param.Name == header)
                {
                    Request.Parameters.RemoveAt(i--);
                }
            }
        }
        public void SetRefer(string refer)
        {
            if (string.IsNullOrEmpty(refer))
            {
                return;
            }
            AddHeader("Referer", refer);
        }
        public void SetContentType(string contentType)
        {
            AddHeader("Content-Type", contentType);
        }
        public void SetCookies(TCookies cookies)
        {
            cookies.CookieList.ForEach(o => SetCookie(o.Name, o.Value));
        }
        public void SetCookie(TCookie tCookie)
        {
            this.SetCookie(tCookie.Name, tCookie.Value);
        }
        /// <summary>
        /// Both parts are trimmed, so " sid " and "sid" name the same cookie.
        /// </summary>
        public void SetCookie(string name, string value)
        {
            Request.AddCookie(name.Trim(), value.Trim());
        }
        public void ClearCookie()
        {
            // Uses the same index step-back as RemoveHeader and removes every cookie parameter,
            // leaving headers and query strings in place.
            for (int i = 0; i < Request.Parameters.Count; i++)
            {
                var n_param = Request.Parameters[i];
                if (n_param.Type == ParameterType.Cookie)
                {
                    Request.Parameters.RemoveAt(i--);
                }
            }
        }
        public void AddQueryString(string tails)
        {
            // Splits on '&', then on the first '='. For example, "a=1&b=x=y&c&d=" adds a="1",
            // b="x=y" and d="", and skips "c" because it has no '='.
            string[] urlTails = tails.Split('&');
            foreach (var item in urlTails)
            {
                int pos = item.IndexOf('=');
                if (pos == -1)
                {
                    continue;
                }
                string name = item.Substring(0, pos);
                string value = item.Substring(pos + 1, item.Length - pos - 1);
                AddQueryString(name, value);
            }
        }
        public void AddQueryString(string name, string value)
        {
            // Values are sent without encoding, so callers must encode reserved characters
            // themselves.
            Request.AddParameter(name, value, ParameterType.QueryStringWithoutEncode);
        }

        public void AddFile(string name, byte[] bytes, string fileName)
        {
            Request.AddFile(name, bytes, fileName);
        }

        protected virtual async Task ExecuteTask(Action_1 onFinish = null)
        {
            // Reset first so the lazy accessors rebuild from the new response rather than the
            // previous one.
            _RespCookies = null;
            _RespHeaders = null;
            try
            {
                Response = await Client.ExecuteTaskAsync(Request);
            }
            catch (Exception ex)
            {
                GLogger.Exception(ex.ToString());
                // A thrown exception becomes an error response so the rest of the method runs the
                // same way. Its StatusCode is not OK, so it goes through the logging and retry
                // check below.
                Response = new RestResponse { Request = Request, ResponseStatus = ResponseStatus.Error, ErrorMessage = ex.Message, ErrorException = ex };
            }

            if (Response.StatusCode != HttpStatusCode.OK)
            {
                if (!string.IsNullOrEmpty(TargetProxy)) Logger?.Print(ELogType.Exception, "LightHttp: " + TargetProxy);
                string log = string.Format("LightHttp: {0} -> {1} {2}", Client.BaseUrl, this.Response.StatusCode.ToString(), this.Response.ErrorMessage);
                Logger?.Print(ELogType.Exception, log);
                // A failure counts as a timeout only if its error message contains one of these
                // three substrings; other failures, such as a 404, are not retried.
                bool isTimeOut = this.ErrorMessage.Contains("ServiceUnavailable") || this.ErrorMessage.Contains("timed-out") || this.ErrorMessage.Contains("超时");
                // A retry resends the same Request with every parameter added so far. The return
                // keeps the callbacks from firing in both the outer and inner call, so they run
                // once, from the final attempt.
                if (RetryTime > 0 & isTimeOut)
                {
                    RetryTime--;
                    await ExecuteTask(onFinish);
                    return;
                }
            }


            // Callbacks run even after a non-OK status and receive whatever Content is present.
            // The order is OnRespCookie (only if cookies came back), then onFinish, then
            // OnFinishHook. Exceptions they throw are logged, not rethrown.
            try
            {
                if (RespCookies.HasCookie)
                {
                    OnRespCookie?.Invoke(RespCookies);
                }
                onFinish?.Invoke(Content);
                OnFinishHook?.Invoke(Content);
            }
            catch (Exception ex)
            {
                GLogger.Exception(ex.ToString());
            }
        }
        public async Task<string> DoGet(Action_1 onFinish = null)
        {
            Request.Method = Method.GET;
            await ExecuteTask(onFinish);
            return Content;
        }

        public async Task<byte[]> DoGetRaw(Action<byte[]> onFinish = null)
        {
            Request.Method = Method.GET;
            // onFinish is not passed on, so no string callback runs here; only the byte callback
            // runs, and OnFinishHook still receives Content.
            await ExecuteTask();
            try
            {
                onFinish?.Invoke(RawData);

            }
            catch (Exception ex)
            {
                GLogger.Exception(ex.ToString());
            }
            return RawData;
        }

        public async Task<string> DoPost(string post = "", Action_1 onFinish = null)
        {
            Request.Method = Method.POST;
            // The body goes as an unnamed RequestBody parameter under whatever Content-Type
            // headers are set, which is JSON by default.
            Request.AddParameter("", post, ParameterType.RequestBody);
            await ExecuteTask(onFinish);
            return Content;
        }
        public Task<string> DoPostJson(Dictionary<string, object> param, Action_1 onFinish = null)
        {
            // A null dictionary posts an empty body; otherwise the JSON is indented.
            string json = param == null ? string.Empty : JsonConvert.SerializeObject(param, Formatting.Indented);
            return DoPost(json, onFinish);
        }
        public Task<string> DoPostForm(Dictionary<string, object> param, Action_1 onFinish = null)
        {
            // Adds the form Content-Type alongside any Content-Type already present, because
            // SetContentType only adds headers.
            SetContentType(MimeType_Form);
            List<string> arr = new List<string>();
            if (param != null)
                foreach (var item in param) arr.Add(string.Format("{0}={1}", WebUtility.UrlEncode(item.Key), WebUtility.UrlEncode(Convert.ToString(item.Value))));
            string content = string.Join("&", arr.ToArray());
            return DoPost(content, onFinish);
        }
        public async Task<string> DoPostFile(IDictionary<string, object> textParam, IList<FileItem> fileParam, Action_1 onFinished = null)
        {
            // The boundary is built from the current clock ticks in hex, so two calls within the
            // same tick get the same boundary.
            var boundary = "WebKitFormBoundary" + DateTime.Now.Ticks.ToString("X"); // 随机分隔线
            MemoryStream reqStream = new MemoryStream();
            // Every part is preceded by CRLF, "--", the boundary and CRLF, so the body begins with
            // a CRLF; the closing delimiter adds "--" after the boundary.
            byte[] itemBoundaryBytes = Encoding.UTF8.GetBytes("\r\n--" + boundary + "\r\n");
            byte[] endBoundaryBytes = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
            #region 处理文字消息
            if (textParam != null)
            {
                // Each text value is written as a text/plain part named by its key, using the
                // value's string form.
                string textTemplate = "Content-Disposition:form-data;name=\"{0}\"\r\nContent-Type:text/plain\r\n\r\n{1}";
                foreach (var param in textParam)
                {
                    string textEntry = string.Format(textTemplate, param.Key, param.Value);
                    byte[] itemBytes = Encoding.UTF8.GetBytes(textEntry);
                    // 写入字符串的Key
                    reqStream.Write(itemBoundaryBytes, 0, itemBoundaryBytes.Length);
                    reqStream.Write(itemBytes, 0, itemBytes.Length);
                }
            }
            #endregion

            #region 处理文件
            if (fileParam != null)
            {
                string fileTemplate = "Content-Disposition:form-data;name=\"{0}\";filename=\"{1}\"\r\nContent-Type:{2}\r\n\r\n";
                foreach (var fileItem in fileParam)
                {
                    // FileItem.Name serves as both the form field name and the filename.
                    string fileEntry = string.Format(fileTemplate, fileItem.Name, fileItem.Name, fileItem.MimeType);
                    byte[] itemBytes = Encoding.UTF8.GetBytes(fileEntry);
                    byte[] fileBytes = fileItem.Bytes;
                    reqStream.Write(itemBoundaryBytes, 0, itemBoundaryBytes.Length);
                    reqStream.Write(itemBytes, 0, itemBytes.Length);
                    reqStream.Write(fileBytes, 0, fileBytes.Length);
                }
            }
            #endregion

            reqStream.Write(endBoundaryBytes, 0, endBoundaryBytes.Length);
            byte[] bytes = reqStream.ToArray();
            reqStream.Close();

            // The boundary in this header must match the one written into the body above.
            SetContentType("multipart/form-data;charset=utf-8;boundary=" + boundary);
            Request.Method = Method.POST;
            // DataFormat.None leaves the byte body as it is rather than serializing it.
            Request.RequestFormat = DataFormat.None;
            Request.AddParameter("", bytes, ParameterType.RequestBody);
            await ExecuteTask(onFinished);
            return Content;
        }

        public async Task<string> DoDelete(Action_1 onFinish = null)
        {
            Request.Method = Method.DELETE;
            await ExecuteTask(onFinish);
            return Content;
        }

        /// <summary>
        /// Runs as async void, so callers cannot await it; success and failure are reported only
        /// through onFinished. The download uses a separate WebClient, so the proxy, headers,
        /// cookies, timeouts and user agent set on this instance are not applied.
        /// </summary>
        public async void DoDownloadFile(string filePath, Action<long, long> onProgress = null, Action_1 onFinished = null)
        {
            var progressHandler = new DownloadProgressChangedEventHandler((s, e) =>
            {
                onProgress?.Invoke(e.BytesReceived, e.TotalBytesToReceive);
            });
            var finishHandler = new System.ComponentModel.AsyncCompletedEventHandler((s, e) =>
            {
                // onFinished receives null on success and the exception text on failure.
                if (e.Error != null) return; // 失败由下面的 catch 报告
                onFinished?.Invoke(null);
                // Cleared after success so the callback cannot fire a second time.
                onFinished = null;
            });
            try
            {
                using WebClient wclient = new WebClient();
                wclient.DownloadProgressChanged += progressHandler;
                wclient.DownloadFileCompleted += finishHandler;
                await wclient.DownloadFileTaskAsync(TargetUrl, filePath);
            }
            catch (Exception ex)
            {
                Logger?.Print(ELogType.Exception, ex.ToString());
                onFinished?.Invoke(ex.ToString());
            }
        }
    }
}
