// Buyer accounts of Taobao, PinDuoDuo and 1688: login pages, sessions (in the world's accounts), pages that need one.
using System.Net;
using System.Text.Json.Nodes;

static partial class Site
{
    static void Accounts()
    {
        Handlers["login.taobao.com"] = TaoLogin;
        Handlers["i.taobao.com"] = ctx => World.SessionAccount(ctx, "taobao", TaoSession) == null
            ? Redirect(ctx, "https://login.taobao.com/member/login.jhtml?redirectURL=" + Uri.EscapeDataString("https://i.taobao.com/my_taobao.htm"))
            : Html(ctx, "我的淘宝", "<h1>我的淘宝</h1>");
        Handlers["buy.m.tmall.com"] = ctx => Html(ctx, "收货地址", "<div id=\"addressList\"></div>");

        Handlers["login.1688.com"] = AliLogin;
        Handlers["work.1688.com"] = ctx => Html(ctx, "工作台", "<h1>1688 买家工作台</h1>");
        Handlers["lift2.m.1688.com"] = ctx => World.SessionAccount(ctx, "i688", AliSession) == null
            ? Redirect(ctx, "https://login.1688.com/member/signin.htm")
            : Html(ctx, "收货地址", "<h1>管理收货地址</h1>");
        Handlers["trade2.m.1688.com"] = ctx => Html(ctx, "我的订单", "<h1>待付款</h1>");
    }

    static Task Redirect(HttpContext ctx, string url)
    {
        ctx.Response.Redirect(url);
        return Task.CompletedTask;
    }

    /// <summary>The account's name when the request carries its right password (query, form or JSON), else null.</summary>
    static async Task<string> CheckPassword(HttpContext ctx, string plat, string nameKey, string passwordKey)
    {
        string name = ctx.Request.Query[nameKey], password = ctx.Request.Query[passwordKey];
        if (ctx.Request.HasFormContentType)
        {
            var form = await ctx.Request.ReadFormAsync();
            name ??= form[nameKey];
            password ??= form[passwordKey];
        }
        else if (ctx.Request.Method == "POST")
        {
            var json = JsonNode.Parse(await new StreamReader(ctx.Request.Body).ReadToEndAsync());
            name ??= Str(json, nameKey);
            password ??= Str(json, passwordKey);
        }
        var account = World.At(plat, "accounts", name ?? "");
        return account != null && Str(account, "password") == password ? name : password == null ? null : "";
    }

    /// <summary>A new session of the account, kept in the world.</summary>
    static string NewSession(string plat, string name)
    {
        string session = Guid.NewGuid().ToString("N");
        var sessions = Arr(World.At(plat, "accounts", name), "sessions").DeepClone().AsArray();
        sessions.Add(session);
        World.Merge(new JsonObject { [plat] = new JsonObject { ["accounts"] = new JsonObject { [name] = new JsonObject { ["sessions"] = sessions } } } });
        return session;
    }

    static void SetCookie(HttpContext ctx, string name, string value, string domain) =>
        ctx.Response.Headers.Append("Set-Cookie", $"{name}={value}; Domain={domain}; Path=/");

    static Task LoginForm(HttpContext ctx, string title, bool failed) => Html(ctx, title, (failed ? "<p class=\"error\">账号名或登录密码不正确</p>" : "")
        + "<form method=\"post\"><input id=\"fm-login-id\" name=\"loginId\"/><input id=\"fm-login-password\" name=\"password\" type=\"password\"/></form>");

    static async Task TaoLogin(HttpContext ctx)
    {
        string name = await CheckPassword(ctx, "taobao", "loginId", "password");
        if (string.IsNullOrEmpty(name))
        {
            await LoginForm(ctx, "淘宝网 - 淘！我喜欢", name == "");
            return;
        }
        SetCookie(ctx, "_nk_", Uri.EscapeDataString(name), ".taobao.com");
        SetCookie(ctx, TaoSession, NewSession("taobao", name), ".taobao.com");
        IssueToken(ctx);
        await Redirect(ctx, "https://i.taobao.com/my_taobao.htm");
    }

    static async Task AliLogin(HttpContext ctx)
    {
        string name = await CheckPassword(ctx, "i688", "loginId", "password");
        if (string.IsNullOrEmpty(name))
        {
            await LoginForm(ctx, "登录 - 阿里巴巴", name == "");
            return;
        }
        SetCookie(ctx, AliSession, NewSession("i688", name), ".1688.com");
        SetCookie(ctx, "__cn_logon__", "true", ".1688.com");
        SetCookie(ctx, "__cn_logon_id__", Uri.EscapeDataString(name), ".1688.com");
        await Redirect(ctx, "https://work.1688.com/?tracelog=login_target_is_blank_1688");
    }

    static async Task PinLogin(HttpContext ctx)
    {
        string name = await CheckPassword(ctx, "pindd", "mobile", "password");
        if (string.IsNullOrEmpty(name))
        {
            await Json(ctx, new JsonObject { ["error_code"] = 40001, ["error_msg"] = "手机号或密码错误" });
            return;
        }
        SetCookie(ctx, PinSession, NewSession("pindd", name), ".yangkeduo.com");
        await Json(ctx, new JsonObject { ["success"] = true, ["uid"] = name });
    }

    static Task PinPersonal(HttpContext ctx, bool profile)
    {
        var account = World.SessionAccount(ctx, "pindd", PinSession);
        if (account == null)
            return Redirect(ctx, "https://mobile.yangkeduo.com/login.html?from=" + Uri.EscapeDataString("https://mobile.yangkeduo.com/personal.html"));
        return profile ? Html(ctx, "个人资料", "<script>window.rawData=" + ToJson(new JsonObject { ["nickname"] = Str(account, "nickname") }) + ";</script>")
            : Html(ctx, "个人中心", "<h1>个人中心</h1>");
    }
}
