// The PinDuoDuo open platform's router (gw-api.pinduoduo.com/api/router), from the world's "open": applications
// (client id -> secret), authorisation codes issued for malls, malls, and the access tokens it has given.
using System.Text.Json.Nodes;

static partial class Site
{
    static void OpenPlatform()
    {
        Handlers["gw-api.pinduoduo.com"] = ctx => ctx.Request.Path == "/api/router" ? Router(ctx) : NotFound(ctx);
    }

    static Task OpenError(HttpContext ctx, int code, string message) =>
        Json(ctx, new JsonObject { ["error_response"] = new JsonObject { ["error_code"] = code, ["error_msg"] = message } });

    static async Task Router(HttpContext ctx)
    {
        var form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : null;
        var p = form?.Keys.ToDictionary(k => k, k => form[k].ToString()) ?? new Dictionary<string, string>();
        var app = World.At("open", "apps", p.GetValueOrDefault("client_id") ?? "");
        if (app == null)
        {
            await OpenError(ctx, 10016, "client_id不存在");
            return;
        }
        string secret = Str(app, "secret");
        string source = secret + string.Concat(p.Where(kv => kv.Key != "sign").OrderBy(kv => kv.Key, StringComparer.Ordinal).Select(kv => kv.Key + kv.Value)) + secret;
        if (Md5(source).ToUpper() != p.GetValueOrDefault("sign"))
        {
            await OpenError(ctx, 10019, "签名错误");
            return;
        }
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        switch (p.GetValueOrDefault("type"))
        {
            case "pdd.pop.auth.token.create":
                var code = World.At("open", "codes", p.GetValueOrDefault("code") ?? "");
                if (code == null || Bool(code, "used") || Str(code, "client_id") != p["client_id"])
                {
                    await OpenError(ctx, 10003, "授权码无效或已使用");
                    return;
                }
                string mallId = Str(code, "mall_id"), access = Guid.NewGuid().ToString("N"), refresh = Guid.NewGuid().ToString("N");
                var mall = World.At("open", "malls", mallId);
                World.Merge(JsonNode.Parse($"{{\"open\":{{\"codes\":{{\"{p["code"]}\":{{\"used\":true}}}},\"tokens\":{{\"{access}\":{{\"mall_id\":\"{mallId}\",\"client_id\":\"{p["client_id"]}\",\"expires_at\":{now + 86400}}}}}}}}}").AsObject());
                await Json(ctx, new JsonObject
                {
                    ["pop_auth_token_create_response"] = new JsonObject
                    {
                        ["access_token"] = access, ["expires_at"] = now + 86400, ["expires_in"] = 86400,
                        ["refresh_token"] = refresh, ["refresh_token_expires_at"] = now + 30 * 86400,
                        ["owner_id"] = mallId, ["owner_name"] = Str(mall, "owner_name"), ["scope"] = new JsonArray("pdd.mall.info.get"),
                    },
                });
                return;
            case "pdd.mall.info.get":
                var token = World.At("open", "tokens", p.GetValueOrDefault("access_token") ?? "");
                if (token == null || Str(token, "client_id") != p["client_id"])
                    await OpenError(ctx, 10001, "access_token不存在");
                else if ((long)token["expires_at"] < now)
                    await OpenError(ctx, 10035, "access_token已过期");
                else
                {
                    var info = World.At("open", "malls", Str(token, "mall_id"));
                    await Json(ctx, new JsonObject
                    {
                        ["mall_info_get_response"] = new JsonObject
                        {
                            ["mall_id"] = long.Parse(Str(token, "mall_id")), ["mall_name"] = Str(info, "name"),
                            ["merchant_type"] = info?["merchant_type"]?.DeepClone(), ["mall_desc"] = Str(info, "desc"),
                        },
                    });
                }
                return;
            default:
                await OpenError(ctx, 10000, "接口不存在");
                return;
        }
    }
}
