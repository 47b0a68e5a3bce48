/*
 * Wraps the WinForms Chromium control so host code can watch and steer a page: InitCef configures
 * CEF once, and each CefBrowser installs its own request, download, menu and lifespan handlers.
 * Every resource request goes through one CefResourceRequestHandler per browser. It reports
 * cookies, reads POST bodies of URLs that contain a registered keyword, and buffers response
 * bodies through CefResponseFilter. CefBrowser keeps keyword-to-callback maps, pushes their key
 * lists down into that handler, matches the completed URLs against them, and replays each callback
 * on the UI thread of Invoker or of the browser itself.
 */
using AppBase.Common;
using CefSharp;
using CefSharp.WinForms;
using Base;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace AppBase.CefExt {

    /// <summary>
    /// Chromium control that routes CEF callbacks, which arrive on CEF threads, to host delegates
    /// on a UI thread. Hooks take effect for requests made after they are registered.
    /// </summary>
    public class CefBrowser : ChromiumWebBrowser {

        /// <summary>
        /// Shared control used to marshal callbacks for every CefBrowser; when null, each browser
        /// marshals through itself.
        /// </summary>
        public static Control Invoker;

        /// <summary>
        /// Picks the control whose Invoke runs the host callbacks: the static Invoker if one is
        /// set, otherwise this browser.
        /// </summary>
        private Control _Invoker {
            get {
                if (Invoker != null) return Invoker;
                return this;
            }
        }

        /// <summary>
        /// Keyword-to-callback maps; keys are matched as substrings of the URL. They are locked
        /// because they are written from host code and read from CEF threads.
        /// </summary>
        private Dictionary<string, Action_Request> PostDataMap = new Dictionary<string, Action_Request>();
        private Dictionary<string, RequestHooker> ResourceLoadMap = new Dictionary<string, RequestHooker>();

        public delegate void Action_TitleChanged(CefBrowser browser, TitleChangedEventArgs e);

        public Action_TitleChanged OnTitleChanged;

        public delegate void Action_AddrChanged(CefBrowser browser, AddressChangedEventArgs e);

        public Action_AddrChanged OnAddressChanged;

        public delegate void Action_FrameLoadEnd(CefBrowser browser, FrameLoadEndEventArgs e);

        public Action_FrameLoadEnd OnFrameLoadEnd;

        public delegate void Action_Browser(CefBrowser browser);

        public Action_Browser OnClosed;

        public delegate void Action_Cookie(CefBrowser browser, TCookie cookie);

        public Action_Cookie OnSaveCookie;

        public Action_Cookie OnSendCookie;

        public delegate void Action_Request(CefBrowser browser, string url, string data);

        /// <summary>
        /// Must run before any CefBrowser is constructed, because Cef.Initialize applies the
        /// settings process-wide. The subprocess executable is expected next to the program, and
        /// disk cache and session cookies go to UtilFolder.CefCache.
        /// </summary>
        public static void InitCef() {
            CefSettings setting = new CefSettings();
            setting.BrowserSubprocessPath = ProcTool.ProgramFolder + "/CefSharp.BrowserSubprocess.exe";
            setting.Locale = "zh-CN";
            setting.AcceptLanguageList = "zh-CN";
            setting.LogSeverity = LogSeverity.Disable;
            setting.WindowlessRenderingEnabled = true;
            setting.PersistSessionCookies = true;
            setting.IgnoreCertificateErrors = false;
            setting.UserAgent = Base.Http.LightHttp.UserAgent_Win;
            setting.CachePath = UtilFolder.CefCache;
            setting.SetOffScreenRenderingBestPerformanceArgs();

            Cef.Initialize(setting);
            Cef.EnableHighDPISupport();
        }

        /// <summary>
        /// Per-keyword settings for a response hook: the callback, the charset used to decode the
        /// buffered body, and an optional resource type the response must match.
        /// </summary>
        class RequestHooker {
            public Action_Request CallBack;
            public Encoding Encoding = Encoding.UTF8;
            public ResourceType? ResourceType;
        }

        /// <summary>
        /// Base constructor for the others. Handlers are assigned before the event wiring below,
        /// which casts RequestHandler back to CefRequestHandler. Any later replacement of
        /// RequestHandler makes those casts, and the ones in SetUserAgent and the hook methods,
        /// yield null.
        /// </summary>
        public CefBrowser(string url) : base(url, null) {

            RequestHandler = new CefRequestHandler();
            DownloadHandler = new CefDownloadHandler();
            MenuHandler = new CefMenuHandler();
            LifeSpanHandler = new CefLifeSpanHandler();

            AddressChanged += OnAddressChanged_T;
            TitleChanged += OnTitleChanged_T;
            FrameLoadEnd += OnFrameLoadEnd_T;

            (RequestHandler as CefRequestHandler).OnSaveCookie += OnSaveCookie_T;
            (RequestHandler as CefRequestHandler).OnSendCookie += OnSendCookie_T;
            (RequestHandler as CefRequestHandler).OnPostData += OnPostData_T;
            (RequestHandler as CefRequestHandler).OnResourcesLoaded += OnResourceLoaded_T;
        }

        /// <summary>
        /// When individual is true, the browser gets a fresh RequestContext, so its cookies and
        /// cache are kept apart from the global context. When false, it uses the global context.
        /// </summary>
        public CefBrowser(string url, bool individual) : this(url) {
            if (individual) {
                RequestContext = new RequestContext();
            }
        }

        /// <summary>
        /// Uses the RequestContext that CefCookie.GetRequestContext returns for rcPath.
        /// </summary>
        public CefBrowser(string url, string rcPath) : this(url) {
            RequestContext = CefCookie.GetRequestContext(rcPath);
        }

        /// <summary>
        /// OnClosed fires only on an explicit dispose, after the base control has been torn down.
        /// </summary>
        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
            if(disposing)OnClosed?.Invoke(this);
        }

        public bool ImageLoading {
            set {
                BrowserSettings.ImageLoading = value ? CefState.Enabled : CefState.Disabled;
            }
        }

        /// <summary>
        /// Stored in the shared resource handler and applied as the User-Agent header of every
        /// later resource request. A null or empty value leaves the header as it is.
        /// </summary>
        public void SetUserAgent(string ua) {
            (RequestHandler as CefRequestHandler).UserAgent = ua;
        }

        /// <summary>
        /// Replaces the keyword list checked in CefRequestHandler.OnBeforeBrowse. Any navigation
        /// whose raw URL contains one of the keywords is cancelled.
        /// </summary>
        public void SetBlockUrls(List<string> keywords) {
            (RequestHandler as CefRequestHandler).BlockUrlKeywords = keywords;
        }

        /// <summary>
        /// Registering the same keyword again replaces its callback. The handler gets a new copy of
        /// the key list, so requests that complete afterwards are checked against all keys.
        /// </summary>
        public void HookPostData(string urlKeyword, Action_Request onPost) {
            lock (PostDataMap) PostDataMap[urlKeyword] = onPost;
            (RequestHandler as CefRequestHandler).PostUrlKeywords = PostDataMap.Keys.ToList();
        }

        public void HookResLoaded(string urlKeyword, Action_Request onLoaded) {
            HookResLoaded(urlKeyword, onLoaded, Encoding.UTF8);
        }

        /// <summary>
        /// For example, HookResLoaded("api/list", cb, Encoding.UTF8, ResourceType.Xhr) gives a
        /// request to ".../api/list?p=2" a response filter. When the request completes, cb receives
        /// the decoded URL and the UTF-8 body, but only if the request was an XHR.
        /// </summary>
        public void HookResLoaded(string urlKeyword, Action_Request onLoaded, Encoding coding, ResourceType? resType = null) {
            var hook = new RequestHooker();
            hook.CallBack = onLoaded;
            hook.Encoding = coding;
            hook.ResourceType = resType;
            lock (ResourceLoadMap) ResourceLoadMap[urlKeyword] = hook;
            (RequestHandler as CefRequestHandler).FilterUrlKeywords = ResourceLoadMap.Keys.ToList();
        }

        public Task<TCookies> GetAllCookies() {
            // A browser without its own RequestContext reads cookies from the global cookie
            // manager; otherwise it reads from its context's manager.
            var cm = RequestContext == null? Cef.GetGlobalCookieManager() : RequestContext.GetCookieManager(null);
            return CefCookie.GetAllCookies(cm);
        }

        public Task<TCookies> GetUrlCookies(string url) {
            var cm = RequestContext == null ? Cef.GetGlobalCookieManager() : RequestContext.GetCookieManager(null);
            return CefCookie.GetUrlCookies(cm, url);
        }

        public void SetCookieContainer(TCookies cookies) {
            var cm = RequestContext == null ? Cef.GetGlobalCookieManager() : RequestContext.GetCookieManager(null);
            CefCookie.SetCookieContainer(cm, cookies);
        }

        /// <summary>
        /// Calls on a disposed browser are ignored. Display and close are handled by the Displayer
        /// singleton.
        /// </summary>
        public void Open(bool large = true, bool statusBar = true) {
            if (IsDisposed) return;
            Displayer.Instance.ShowBrowser(this, large, statusBar);
        }

        public void Shutdown() {
            if (IsDisposed) return;
            Displayer.Instance.CloseBrowser(this);
        }

        /// <summary>
        /// Runs on a CEF thread for every cookie the page saves. Control.Invoke blocks only until
        /// the lambda reaches its first await. After the one-millisecond delay, the host callback
        /// continues on the UI thread, so the CEF thread does not wait for host code. Exceptions
        /// are logged rather than allowed to escape.
        /// </summary>
        private void OnSaveCookie_T(TCookie cookie) {
            if (IsDisposed) return;
            if (OnSaveCookie == null) return;
            Action act = async () => {
                try {
                    await Task.Delay(1);
                    OnSaveCookie?.Invoke(this, cookie);
                } catch(Exception e) {
                    GLogger.Exception(e.ToString());
                }
            };
            _Invoker.Invoke(act);
        }

        private void OnSendCookie_T(TCookie cookie) {
            if (IsDisposed) return;
            if (OnSendCookie == null) return;
            Action act = async () => {
                try {
                    await Task.Delay(1);
                    OnSendCookie?.Invoke(this, cookie);
                } catch (Exception e) {
                    GLogger.Exception(e.ToString());
                }
            };
            _Invoker.Invoke(act);
        }

        /// <summary>
        /// The first entry in enumeration order whose key occurs in the URL wins. For example, with
        /// keys "login" and "login/check", the URL ".../login/check" may go to either callback.
        /// </summary>
        private void OnPostData_T(string url, string content) {
            if (IsDisposed) return;
            Action_Request hook = null;
            lock (PostDataMap) foreach(var item in PostDataMap) {
                if (url.Contains(item.Key)) {
                    hook = item.Value;
                    break;
                }
            }
            if (hook == null) return;
            Action act = async () => {
                try {
                    await Task.Delay(1);
                    hook?.Invoke(this, url, content);
                } catch (Exception e) {
                    GLogger.Exception(e.ToString());
                }
            };
            _Invoker.Invoke(act);
        }

        /// <summary>
        /// Runs after CefResourceRequestHandler has removed the finished filter. Bytes are decoded
        /// here on the CEF thread, with the hook's Encoding, before the callback is marshalled.
        /// When a ResourceType was registered and differs from the filter's, the body is dropped.
        /// </summary>
        private void OnResourceLoaded_T(string url, CefResponseFilter filter) {
            if (IsDisposed) return;
            RequestHooker hooker = null;
            lock (ResourceLoadMap) foreach (var item in ResourceLoadMap) {
                if (url.Contains(item.Key)) {
                    hooker = item.Value;
                    break;
                }
            }
            if (hooker == null) return;
            if (hooker.ResourceType.HasValue)
                if (hooker.ResourceType.Value != filter.ResourceType) return;
            string content = filter.GetString(hooker.Encoding);
            Action_Request hook = hooker.CallBack;
            Action act = async () => {
                try {
                    await Task.Delay(1);
                    hook?.Invoke(this, url, content);
                } catch (Exception e) {
                    GLogger.Exception(e.ToString());
                }
            };
            _Invoker.Invoke(act);
        }

        /// <summary>
        /// Title, address and frame-load events follow the same pattern as the cookie relays: they
        /// skip early when no host delegate is set, then run it on the UI thread after a short
        /// await.
        /// </summary>
        private void OnTitleChanged_T(object sender, TitleChangedEventArgs e) {
            if (IsDisposed) return;
            if (OnTitleChanged == null) return;
            Action act = async () => {
                try {
                    await Task.Delay(1);
                    OnTitleChanged?.Invoke(this, e);
                } catch (Exception ex) {
                    GLogger.Exception(ex.ToString());
                }
            };
            _Invoker.Invoke(act);
        }

        private void OnAddressChanged_T(object sender, AddressChangedEventArgs e) {
            if (IsDisposed) return;
            if (OnAddressChanged == null) return;
            Action act = async () => {
                try {
                    await Task.Delay(1);
                    OnAddressChanged?.Invoke(this, e);
                } catch (Exception ex) {
                    GLogger.Exception(ex.ToString());
                }
            };
            _Invoker.Invoke(act);
        }

        private void OnFrameLoadEnd_T(object sender, FrameLoadEndEventArgs e) {
            if (IsDisposed) return;
            if (OnFrameLoadEnd == null) return;
            Action act = async () => {
                try {
                    await Task.Delay(1);
                    OnFrameLoadEnd?.Invoke(this, e);
                } catch (Exception ex) {
                    GLogger.Exception(ex.ToString());
                }
            };
            _Invoker.Invoke(act);
        }
    }
    
    /// <summary>
    /// Replaces the page context menu with a short fixed set of commands.
    /// </summary>
    public class CefMenuHandler : IContextMenuHandler {

        private const CefMenuCommand ShowDevToolsCommand = (CefMenuCommand)1024;

        /// <summary>
        /// Returning false lets CEF run the default action for each command, including
        /// ShowDevToolsCommand after DevTools has been opened.
        /// </summary>
        public virtual bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags) {
            switch (commandId) {
                case ShowDevToolsCommand:
                    browserControl.ShowDevTools();
                    break;
            }
            return false;
        }

        public virtual void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame) {
            
        }

        /// <summary>
        /// Returning false makes CEF show its own menu, built from the model filled in
        /// OnBeforeContextMenu.
        /// </summary>
        public virtual bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback) {
            return false;
        }

        /// <summary>
        /// Back and Forward are always present. Read-only text with a selection adds only Copy. Any
        /// editable field adds Cut, Copy, Paste, a separator and Delete. Anything else adds Reload.
        /// The else-if can only succeed when the field is editable, because a selection in a
        /// non-editable field is handled by the first branch.
        /// </summary>
        public virtual void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model) {
            model.Clear();
            model.AddItem(CefMenuCommand.Back, "返回");
            model.AddItem(CefMenuCommand.Forward, "前进");
            if (!parameters.IsEditable && parameters.SelectionText.Length > 0) {
                model.AddItem(CefMenuCommand.Copy, "复制");
            } else if (parameters.IsEditable || parameters.SelectionText.Length > 0) {
                model.AddItem(CefMenuCommand.Cut, "剪切");
                model.AddItem(CefMenuCommand.Copy, "复制");
                model.AddItem(CefMenuCommand.Paste, "粘帖");
                model.AddSeparator();
                model.AddItem(CefMenuCommand.Delete, "删除");
            } else {
                model.AddItem(CefMenuCommand.Reload, "刷新");
            }
        }
    }

    public class CefLifeSpanHandler : ILifeSpanHandler {

        public virtual bool DoClose(IWebBrowser browserControl, IBrowser browser) {
            return false;
        }

        public virtual void OnAfterCreated(IWebBrowser browserControl, IBrowser browser) {
            
        }

        public virtual void OnBeforeClose(IWebBrowser browserControl, IBrowser browser) {
            
        }

        /// <summary>
        /// Popups never open a new window. The target URL loads in the same browser, and returning
        /// true cancels the popup.
        /// </summary>
        public virtual bool OnBeforePopup(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition
            , bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess
            , out IWebBrowser newBrowser) {
            
            newBrowser = null;
            browserControl.Load(targetUrl);
            return true;
        }
    }

    public class CefDownloadHandler : IDownloadHandler {

        /// <summary>
        /// An empty path with showDialog set to true lets CEF ask the user where to save, with its
        /// suggested file name.
        /// </summary>
        public void OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback) {
            using (callback) {
                callback.Continue(string.Empty, true);
            }
        }

        public void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback) {
            
        }
    }

    /// <summary>
    /// Passes a response body through unchanged while keeping a copy of every byte, so the whole
    /// body can be decoded after loading completes. One instance exists per request identifier.
    /// </summary>
    public class CefResponseFilter : IResponseFilter {

        public ulong Identifier { get; private set; }

        public ResourceType ResourceType { get; private set; }

        public CefResponseFilter(ulong identifier, ResourceType resourceType) {
            Identifier = identifier;
            ResourceType = resourceType;
        }

        private List<byte> AllData = new List<byte>();
        
        /// <summary>
        /// CEF calls this repeatedly with chunks of the body. For example, with a 70000-byte chunk
        /// and a 65536-byte output buffer, the first branch copies 65536 bytes and reports that
        /// many as read, and the remaining 4464 bytes come back on the next call. A null or empty
        /// input ends the body with Done. Any exception also ends it with Done, counting the whole
        /// input as consumed.
        /// </summary>
        public FilterStatus Filter(Stream dataIn, out long dataInRead, Stream dataOut, out long dataOutWritten) {
            try {
                if (dataIn == null || dataIn.Length == 0) {
                    dataInRead = 0;
                    dataOutWritten = 0;
                    return FilterStatus.Done;
                }
                if(dataIn.Length > dataOut.Length) {
                    byte[] data = new byte[dataOut.Length];
                    dataIn.Seek(0, SeekOrigin.Begin);
                    dataIn.Read(data, 0, data.Length);
                    dataOut.Write(data, 0, data.Length);
                    dataInRead = dataOut.Length;
                    dataOutWritten = dataOut.Length;
                    AllData.AddRange(data);
                } else {
                    dataInRead = dataIn.Length;
                    dataOutWritten = Math.Min(dataInRead, dataOut.Length);
                    dataIn.CopyTo(dataOut);
                    dataIn.Seek(0, SeekOrigin.Begin);
                    byte[] data = new byte[dataIn.Length];
                    dataIn.Read(data, 0, data.Length);
                    AllData.AddRange(data);
                    dataInRead = dataIn.Length;
                    dataOutWritten = dataIn.Length;
                }
                return FilterStatus.NeedMoreData;
            } catch {
                dataInRead = dataIn.Length;
                dataOutWritten = dataIn.Length;
                return FilterStatus.Done;
            }
        }

        public string GetString() {
            return Encoding.UTF8.GetString(AllData.ToArray());
        }

        public string GetString(Encoding coding) {
            return coding.GetString(AllData.ToArray());
        }

        /// <summary>
        /// Only replaces the stored copy that later GetString calls decode, with the UTF-8 bytes of
        /// str.
        /// </summary>
        public void WriteString(string str) {
            AllData.Clear();
            AllData.AddRange(Encoding.UTF8.GetBytes(str));
        }

        public bool InitFilter() {
            return true;
        }

        public void Dispose() {

        }
    }

    /// <summary>
    /// Allows every cookie to be sent and saved, and reports each one, converted by
    /// CefCookie.ToCookie, to the optional observers.
    /// </summary>
    public class CefCookieAccessFilter : ICookieAccessFilter {

        public Action<TCookie> OnSaveCookie;
        public Action<TCookie> OnSendCookie;

        public bool CanSaveCookie(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, Cookie cook) {
            var cookie = CefCookie.ToCookie(cook);
            OnSaveCookie?.Invoke(cookie);
            return true;
        }

        public bool CanSendCookie(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, Cookie cook) {
            var cookie = CefCookie.ToCookie(cook);
            OnSendCookie?.Invoke(cookie);
            return true;
        }
    }

    /// <summary>
    /// One instance is shared by all requests of a browser. Its keyword lists are replaced whole by
    /// CefBrowser whenever a hook is added.
    /// </summary>
    public class CefResourceRequestHandler : IResourceRequestHandler {
        
        public string UserAgent;

        public Action<string, string> OnPostData;

        public Action<TCookie> OnSaveCookie {
            get { return CookieFilter.OnSaveCookie; }
            set { CookieFilter.OnSaveCookie = value; }
        }

        public Action<TCookie> OnSendCookie {
            get { return CookieFilter.OnSendCookie; }
            set { CookieFilter.OnSendCookie = value; }
        }

        public Action<string, CefResponseFilter> OnResourcesLoaded;

        readonly CefCookieAccessFilter CookieFilter = new CefCookieAccessFilter();

        public List<string> PostUrlKeywords = new List<string>();
        public List<string> FilterUrlKeywords = new List<string>();
        /// <summary>
        /// Filters of requests still in flight, keyed by request identifier, from response start
        /// until OnResourceLoadComplete.
        /// </summary>
        private Dictionary<ulong, CefResponseFilter> Filters = new Dictionary<ulong, CefResponseFilter>();

        public ICookieAccessFilter GetCookieAccessFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request) {
            return CookieFilter;
        }

        public IResourceHandler GetResourceHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request) {
            return null;
        }

        /// <summary>
        /// Keywords are matched against the URL-decoded address. Only matching requests get a
        /// filter, and all other responses go through unbuffered.
        /// </summary>
        public IResponseFilter GetResourceResponseFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response) {
            string url = System.Web.HttpUtility.UrlDecode(request.Url);
            foreach (var key in FilterUrlKeywords) {
                if (url.Contains(key)) {
                    var filter = new CefResponseFilter(request.Identifier, request.ResourceType);
                    Filters.Add(request.Identifier, filter);
                    return filter;
                }
            }
            return null;
        }

        /// <summary>
        /// The modified header collection is written back through the Headers setter. URLs with the
        /// "aliim:sendmsg" prefix are also handed to Process.Start, which passes them to the
        /// shell's registered protocol handler, and the load still continues.
        /// </summary>
        public CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback) {
            if (!string.IsNullOrEmpty(UserAgent)) {
                var header = request.Headers;
                header["User-Agent"] = UserAgent;
                request.Headers = header;
            }
            if (request.Url.StartsWith("aliim:sendmsg")) {
                try {
                    System.Diagnostics.Process.Start(request.Url);
                } catch(Exception e) {
                    GLogger.Exception(e.Message);
                }
            }
            return CefReturnValue.Continue;
        }

        public bool OnProtocolExecution(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request) {
            return false;
        }

        /// <summary>
        /// Two independent checks. The first matching POST keyword decodes only the first post-data
        /// element as UTF-8, and a request with no post data stops the keyword search. A buffered
        /// filter for this request is then removed and reported with the decoded URL, whether or
        /// not the load succeeded.
        /// </summary>
        public void OnResourceLoadComplete(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, UrlRequestStatus status, long receivedContentLength) {
            string url = System.Web.HttpUtility.UrlDecode(request.Url);
            foreach (var key in PostUrlKeywords) {
                if (url.Contains(key)) {
                    var bytes = request.PostData?.Elements.FirstOrDefault()?.Bytes;
                    if (bytes == null) break; // GET 请求没有 PostData
                    var content = Encoding.UTF8.GetString(bytes);
                    OnPostData?.Invoke(url, content);

                    break;
                }
            }

            if (Filters.ContainsKey(request.Identifier)) {
                var filter = Filters[request.Identifier];
                Filters.Remove(request.Identifier);
                OnResourcesLoaded?.Invoke(url, filter);
            }
        }

        public void OnResourceRedirect(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, ref string newUrl) {
            
        }

        public bool OnResourceResponse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response) {
            return false;
        }

        public void Dispose() {

        }
    }

    /// <summary>
    /// Browser-level handler: it returns the single resource handler for every request and exposes
    /// that handler's settings and events as its own properties.
    /// </summary>
    public class CefRequestHandler : IRequestHandler {

        public string UserAgent {
            get { return ResourceRequestHandler.UserAgent; }
            set { ResourceRequestHandler.UserAgent = value; }
        }

        public Action<TCookie> OnSaveCookie {
            get { return ResourceRequestHandler.OnSaveCookie; }
            set { ResourceRequestHandler.OnSaveCookie = value; }
        }

        public Action<TCookie> OnSendCookie {
            get { return ResourceRequestHandler.OnSendCookie; }
            set { ResourceRequestHandler.OnSendCookie = value; }
        }

        public List<string> PostUrlKeywords {
            get { return ResourceRequestHandler.PostUrlKeywords; }
            set { ResourceRequestHandler.PostUrlKeywords = value; }
        }

        public List<string> FilterUrlKeywords {
            get { return ResourceRequestHandler.FilterUrlKeywords; }
            set { ResourceRequestHandler.FilterUrlKeywords = value; }
        }

        public Action<string, CefResponseFilter> OnResourcesLoaded {
            get { return ResourceRequestHandler.OnResourcesLoaded; }
            set { ResourceRequestHandler.OnResourcesLoaded = value; }
        }

        public Action<string, string> OnPostData {
            get { return ResourceRequestHandler.OnPostData; }
            set { ResourceRequestHandler.OnPostData = value; }
        }

        public List<string> BlockUrlKeywords = new List<string>();

        readonly CefResourceRequestHandler ResourceRequestHandler = new CefResourceRequestHandler();
        
        public bool GetAuthCredentials(IWebBrowser chromiumWebBrowser, IBrowser browser, string originUrl, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback) {
            return false;
        }

        public IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling) {
            return ResourceRequestHandler;
        }

        /// <summary>
        /// Returning true cancels the navigation. Matching uses the raw, not URL-decoded, address.
        /// </summary>
        public bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect) {
            foreach(var url in BlockUrlKeywords) {
                if (request.Url.Contains(url)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returning false cancels the request, so certificate errors are not bypassed.
        /// </summary>
        public bool OnCertificateError(IWebBrowser chromiumWebBrowser, IBrowser browser, CefErrorCode errorCode, string requestUrl, ISslInfo sslInfo, IRequestCallback callback) {
            return false;
        }

        public void OnDocumentAvailableInMainFrame(IWebBrowser chromiumWebBrowser, IBrowser browser) {
            
        }
        
        public bool OnOpenUrlFromTab(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture) {
            return false;
        }

        public void OnPluginCrashed(IWebBrowser chromiumWebBrowser, IBrowser browser, string pluginPath) {
            
        }

        public bool OnQuotaRequest(IWebBrowser chromiumWebBrowser, IBrowser browser, string originUrl, long newSize, IRequestCallback callback) {
            return false;
        }

        public void OnRenderProcessTerminated(IWebBrowser chromiumWebBrowser, IBrowser browser, CefTerminationStatus status) {
            
        }

        public void OnRenderViewReady(IWebBrowser chromiumWebBrowser, IBrowser browser) {
            
        }

        public bool OnSelectClientCertificate(IWebBrowser chromiumWebBrowser, IBrowser browser, bool isProxy, string host, int port, System.Security.Cryptography.X509Certificates.X509Certificate2Collection certificates, ISelectClientCertificateCallback callback) {
            return false;
        }
    }

}
