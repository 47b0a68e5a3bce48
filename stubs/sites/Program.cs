// Stand-in web sites: plays Taobao, Tmall, PinDuoDuo (yangkeduo), 1688, the PinDuoDuo open platform and the
// VIP item-data service from one in-memory world (world.json plus what tests add through /_admin on loopback;
// a host named under "down" answers 503).
// Every answer is computed from the world in the format the library's parsers read.
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(k =>
{
    int http = int.Parse(Environment.GetEnvironmentVariable("SITES_HTTP_PORT") ?? "80");
    int https = int.Parse(Environment.GetEnvironmentVariable("SITES_HTTPS_PORT") ?? "443");
    var cert = X509Certificate2.CreateFromPemFile(Environment.GetEnvironmentVariable("SITES_CERT"), Environment.GetEnvironmentVariable("SITES_KEY"));
    cert = X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pkcs12), null);
    k.Listen(IPAddress.Loopback, http);
    k.Listen(IPAddress.Loopback, https, l => l.UseHttps(cert));
});
var app = builder.Build();
World.Reset();
var gate = new SemaphoreSlim(1, 1);

app.Run(async ctx =>
{
    await gate.WaitAsync();
    try
    {
        string host = ctx.Request.Host.Host;
        if (host == "127.0.0.1" || host == "localhost")
            await Admin(ctx);
        else if (World.Root["down"]?[host] != null)
            ctx.Response.StatusCode = 503;
        else if (Site.Handlers.TryGetValue(host, out var handler))
            await handler(ctx);
        else
            ctx.Response.StatusCode = 404;
    }
    finally
    {
        gate.Release();
    }
});
app.Run();

static async Task Admin(HttpContext ctx)
{
    switch (ctx.Request.Path.Value)
    {
        case "/_admin/ping":
            await ctx.Response.WriteAsync("pong");
            break;
        case "/_admin/reset":
            World.Reset();
            break;
        case "/_admin/merge":
            World.Merge(JsonNode.Parse(await new StreamReader(ctx.Request.Body).ReadToEndAsync()).AsObject());
            break;
        case "/_admin/world":
            await Site.Json(ctx, World.Root);
            break;
        default:
            ctx.Response.StatusCode = 404;
            break;
    }
}

/// <summary>The in-memory world: items, accounts, applications, keys. Null in a merge removes a key.</summary>
static class World
{
    public static JsonObject Root { get; private set; }

    public static void Reset()
    {
        Root = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "world.json"))).AsObject();
    }

    public static void Merge(JsonObject patch) => MergeInto(Root, patch);

    static void MergeInto(JsonObject to, JsonObject from)
    {
        foreach (var (key, value) in from.ToList())
        {
            if (value == null) to.Remove(key);
            else if (value is JsonObject o && to[key] is JsonObject t) MergeInto(t, o);
            else to[key] = value.DeepClone();
        }
    }

    /// <summary>The node at a path of keys, or null.</summary>
    public static JsonNode At(params string[] path)
    {
        JsonNode node = Root;
        foreach (var key in path) node = (node as JsonObject)?[key];
        return node;
    }

    /// <summary>The account of a platform whose sessions hold the request's session cookie, or null.</summary>
    public static JsonObject SessionAccount(HttpContext ctx, string plat, string cookie)
    {
        string token = ctx.Request.Cookies[cookie];
        if (string.IsNullOrEmpty(token)) return null;
        foreach (var (_, account) in At(plat, "accounts") as JsonObject ?? new JsonObject())
            if ((account["sessions"] as JsonArray)?.Any(s => (string)s == token) == true) return account.AsObject();
        return null;
    }
}

static partial class Site
{
    public static readonly Dictionary<string, Func<HttpContext, Task>> Handlers = new();
    public static readonly JsonSerializerOptions Options = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    static Site()
    {
        PinDD();
        Vip();
        Taobao();
        I688();
        Accounts();
        Images();
        OpenPlatform();
    }

    public static string ToJson(JsonNode node) => node == null ? "null" : node.ToJsonString(Options);

    public static Task Json(HttpContext ctx, JsonNode node)
    {
        ctx.Response.ContentType = "application/json; charset=utf-8";
        return ctx.Response.WriteAsync(ToJson(node));
    }

    public static Task Html(HttpContext ctx, string title, string body)
    {
        ctx.Response.ContentType = "text/html; charset=utf-8";
        return ctx.Response.WriteAsync($"<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>{WebUtility.HtmlEncode(title)}</title></head>\n<body>\n{body}\n</body></html>\n");
    }

    public static string Str(JsonNode node, string key, string def = "") => (string)node?[key] ?? def;
    public static bool Bool(JsonNode node, string key, bool def = false) => node?[key] == null ? def : (bool)node[key];
    public static JsonArray Arr(JsonNode node, string key) => node?[key] as JsonArray ?? new JsonArray();
}
