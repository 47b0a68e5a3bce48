// Taobao's H5 API host (h5api.m.taobao.com): mtop.taobao.detail.getdetail / getdesc 6.0 as jsonp, from the world's
// "taobao", and the item pages. Signed calls need the _m_h5_tk token cookie and the sign md5(token&t&appKey&data);
// a buyer's own APIs also need a session (cookie2).
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

static partial class Site
{
    public const string TaoSession = "cookie2";

    static void Taobao()
    {
        Handlers["h5api.m.taobao.com"] = ctx => ctx.Request.Path.StartsWithSegments("/h5") ? Mtop(ctx) : NotFound(ctx);
        Handlers["h5.m.taobao.com"] = ctx => ctx.Request.Path == "/awp/core/detail.htm" ? TaoItemPage(ctx) : NotFound(ctx);
        Handlers["item.taobao.com"] = ctx => ctx.Request.Path == "/item.htm" ? TaoItemPage(ctx) : NotFound(ctx);
    }

    const string AppKey = "12574478";

    /// <summary>The item page: its scripts call the detail and description APIs, signed as the page's own script signs them.</summary>
    static Task TaoItemPage(HttpContext ctx)
    {
        string id = ctx.Request.Query["id"];
        var item = World.At("taobao", "items", id);
        if (item == null)
            return Html(ctx, "淘宝网", "<p>宝贝不存在</p>");
        string token = (ctx.Request.Cookies["_m_h5_tk"] ?? "").Split('_')[0];
        if ((long?)World.At("taobao", "tokens", token) is not long expiry || expiry < DateTimeOffset.UtcNow.ToUnixTimeMilliseconds())
            token = IssueToken(ctx);
        string Script(string api, string callback, string data)
        {
            long t = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            string src = $"https://h5api.m.taobao.com/h5/{api}/6.0/?jsv=2.4.8&appKey={AppKey}&api={api}&v=6.0&type=jsonp&dataType=jsonp&callback={callback}&t={t}"
                + $"&sign={Md5($"{token}&{t}&{AppKey}&{data}")}&data={Uri.EscapeDataString(data)}";
            return $"<script src=\"{System.Net.WebUtility.HtmlEncode(src)}\"></script>";
        }
        return Html(ctx, Str(item, "title") + "-淘宝网", Script("mtop.taobao.detail.getdetail", "mtopjsonp1", $"{{\"itemNumId\":\"{id}\"}}")
            + "\n" + Script("mtop.taobao.detail.getdesc", "mtopjsonp2", $"{{\"id\":\"{id}\",\"f\":\"desc_{id}\"}}"));
    }

    static string IssueToken(HttpContext ctx)
    {
        string token = Guid.NewGuid().ToString("N");
        long expiry = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeMilliseconds();
        World.Merge(new JsonObject { ["taobao"] = new JsonObject { ["tokens"] = new JsonObject { [token] = expiry } } });
        ctx.Response.Headers.Append("Set-Cookie", $"_m_h5_tk={token}_{expiry}; Domain=.taobao.com; Path=/");
        ctx.Response.Headers.Append("Set-Cookie", $"_m_h5_tk_enc={Md5(token)}; Domain=.taobao.com; Path=/");
        return token;
    }

    static Task NotFound(HttpContext ctx)
    {
        ctx.Response.StatusCode = 404;
        return Task.CompletedTask;
    }

    public static string Md5(string text) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLower();

    static Task Mtop(HttpContext ctx)
    {
        var q = ctx.Request.Query;
        string api = q["api"], callback = q["callback"].FirstOrDefault() ?? "mtopjsonp1";
        var data = JsonNode.Parse(string.IsNullOrEmpty(q["data"]) ? "{}" : q["data"].ToString());
        JsonObject account = null;
        if (q.ContainsKey("sign"))
        {
            string token = (ctx.Request.Cookies["_m_h5_tk"] ?? "").Split('_')[0];
            long? expiry = (long?)World.At("taobao", "tokens", token);
            if (token == "" || expiry == null)
                return Jsonp(ctx, callback, api, "FAIL_SYS_TOKEN_EMPTY::令牌为空", null, true);
            if (expiry < DateTimeOffset.UtcNow.ToUnixTimeMilliseconds())
                return Jsonp(ctx, callback, api, "FAIL_SYS_TOKEN_EXOIRED::令牌过期", null, true);
            if (Md5($"{token}&{q["t"]}&{q["appKey"]}&{q["data"]}") != q["sign"])
                return Jsonp(ctx, callback, api, "FAIL_SYS_ILLEGAL_ACCESS::非法请求", null);
            account = World.SessionAccount(ctx, "taobao", TaoSession);
            if (account == null && !api.StartsWith("mtop.taobao.detail."))
                return Jsonp(ctx, callback, api, "FAIL_SYS_SESSION_EXPIRED::SESSION失效", null);
        }
        else if (Bool(World.At("taobao"), "punish_unsigned"))
            return Html(ctx, "哎哟喂,被挤爆啦,请稍后重试", "<script>var ____tmd____ = true;</script><p>哎哟喂,被挤爆啦</p>");

        switch (api)
        {
            case "mtop.taobao.detail.getdetail":
                var item = World.At("taobao", "items", Str(data, "itemNumId"));
                return item == null ? Jsonp(ctx, callback, api, "FAIL_BIZ_ITEM_NOT_FOUND::宝贝不存在", null)
                    : Jsonp(ctx, callback, api, "SUCCESS::调用成功", TaoDetail(Str(data, "itemNumId"), item));
            case "mtop.taobao.detail.getdesc":
                var described = World.At("taobao", "items", Str(data, "id"));
                if (described == null || Str(data, "f") != "desc_" + Str(data, "id"))
                    return Jsonp(ctx, callback, api, "FAIL_BIZ_DESC_NOT_FOUND::描述不存在", null);
                var pages = new JsonArray();
                if (Str(described, "desc") != "") pages.Add("<txt>" + Str(described, "desc") + "</txt>");
                foreach (var url in Arr(described, "details")) pages.Add("<img>" + (string)url + "</img>");
                return Jsonp(ctx, callback, api, "SUCCESS::调用成功", new JsonObject { ["wdescContent"] = new JsonObject { ["pages"] = pages } });
            default:
                return TaoUserApi(ctx, callback, api, data, account);
        }
    }

    /// <summary>The buyer's own APIs: the address book (data.returnValue is JSON text, as the buyer's pages read it).</summary>
    static Task TaoUserApi(HttpContext ctx, string callback, string api, JsonNode data, JsonObject account)
    {
        if (account["addresses"] is not JsonArray book) account["addresses"] = book = new JsonArray();
        JsonObject Returned(JsonNode value) => new JsonObject { ["returnValue"] = ToJson(value) };
        void Fill(JsonNode address)
        {
            foreach (var key in new[] { "fullName", "mobile", "province", "city", "area", "town", "addressDetail", "divisionCode", "townDivisionCode" })
                address[key] = data[key]?.DeepClone();
            if (Bool(data, "defaultDeliverAddress"))
                foreach (var other in book) other["defaultAddress"] = other == address;
        }
        switch (api)
        {
            case "mtop.taobao.mbis.getDeliverAddrList":
                return Jsonp(ctx, callback, api, "SUCCESS::调用成功", Returned(book));
            case "mtop.taobao.mbis.updateDeliverAddress":
                var address = book.FirstOrDefault(a => Str(a, "deliverId") == Str(data, "deliverId"));
                if (address == null)
                    return Jsonp(ctx, callback, api, "FAIL_BIZ_ADDRESS_NOT_EXIST::地址不存在", null);
                Fill(address);
                return Jsonp(ctx, callback, api, "SUCCESS::调用成功", Returned(true));
            case "mtop.taobao.mbis.insertDeliverAddress":
                var added = new JsonObject { ["deliverId"] = (10000000 + book.Count + 1).ToString(), ["defaultAddress"] = book.Count == 0 };
                book.Add(added);
                Fill(added);
                return Jsonp(ctx, callback, api, "SUCCESS::调用成功", Returned(new JsonObject { ["deliverId"] = Str(added, "deliverId") }));
            default:
                return Jsonp(ctx, callback, api, "FAIL_SYS_API_NOT_FOUNDED::请求API不存在", null);
        }
    }

    /// <summary>A jsonp answer; a token failure sets a fresh token cookie.</summary>
    static Task Jsonp(HttpContext ctx, string callback, string api, string ret, JsonNode data, bool freshToken = false)
    {
        if (freshToken) IssueToken(ctx);
        var answer = new JsonObject { ["api"] = api, ["v"] = "6.0", ["ret"] = new JsonArray(ret), ["data"] = data ?? new JsonObject() };
        ctx.Response.ContentType = "application/javascript; charset=utf-8";
        return ctx.Response.WriteAsync($"{callback}({ToJson(answer)})");
    }

    /// <summary>The sku models of a world item: one per spec key in order, pid/vid numbered.</summary>
    static List<(string pid, string name, List<(string vid, string name, string image)> values)> Models(JsonNode item)
    {
        var models = new List<(string, string, List<(string, string, string)>)>();
        foreach (var sku in Arr(item, "skus"))
            foreach (var spec in Arr(sku, "specs"))
            {
                int m = models.FindIndex(x => x.Item2 == Str(spec, "key"));
                if (m < 0) { models.Add(((1001 + models.Count).ToString(), Str(spec, "key"), new())); m = models.Count - 1; }
                var values = models[m].Item3;
                if (!values.Exists(v => v.Item2 == Str(spec, "value")))
                    values.Add(($"{1001 + m}{values.Count + 1:00}", Str(spec, "value"), m == 0 ? Str(sku, "image") : ""));
            }
        return models;
    }

    static string PropPath(JsonNode sku, List<(string pid, string name, List<(string vid, string name, string image)> values)> models) =>
        string.Join(";", Arr(sku, "specs").Select(spec =>
        {
            var model = models.Find(x => x.name == Str(spec, "key"));
            return model.pid + ":" + model.values.Find(v => v.name == Str(spec, "value")).vid;
        }));

    static JsonObject TaoDetail(string id, JsonNode item)
    {
        var models = Models(item);
        var skuProps = new JsonArray();
        foreach (var m in models)
            skuProps.Add(new JsonObject { ["pid"] = m.pid, ["name"] = m.name, ["values"] = new JsonArray(m.values.Select(v => (JsonNode)new JsonObject { ["vid"] = v.vid, ["name"] = v.name, ["image"] = v.image }).ToArray()) });
        var skus = new JsonArray();
        var sku2info = new JsonObject();
        foreach (var sku in Arr(item, "skus"))
        {
            string skuId = models.Count == 0 ? "0" : Str(sku, "id");
            if (models.Count > 0) skus.Add(new JsonObject { ["skuId"] = skuId, ["propPath"] = PropPath(sku, models) });
            sku2info[skuId] = new JsonObject { ["price"] = new JsonObject { ["priceMoney"] = ((int)Math.Round((double)sku["price"] * 100)).ToString() }, ["quantity"] = ((int)sku["stock"]).ToString() };
        }
        var baseInfo = new JsonArray();
        foreach (var p in Arr(item, "props")) baseInfo.Add(new JsonObject { [Str(p, "key")] = string.Join(" ", Arr(p, "values").Select(v => (string)v)) });
        var stack = new JsonObject
        {
            ["global"] = new JsonObject
            {
                ["data"] = new JsonObject
                {
                    ["trade"] = new JsonObject { ["buyEnable"] = Bool(item, "on_sale", true) },
                    ["item"] = new JsonObject { ["vagueSellCount"] = "月销 " + (int?)item["sold"] },
                    ["skuCore"] = new JsonObject { ["sku2info"] = sku2info },
                    ["delivery"] = new JsonObject { ["from"] = Str(item, "from"), ["postage"] = "快递: " + ((double?)item["postage"] ?? 0).ToString("0.00"), ["logisticsTime"] = Str(item, "logistics") },
                },
            },
        };
        return new JsonObject
        {
            ["item"] = new JsonObject
            {
                ["itemId"] = id, ["title"] = Str(item, "title"), ["categoryId"] = Str(item, "cate"), ["images"] = Arr(item, "gallery").DeepClone(),
                ["taobaoDescUrl"] = $"//market.m.taobao.com/app/detail-project/desc/index.html?id={id}&f=desc_{id}&sellerType=C",
            },
            ["props"] = new JsonObject { ["groupProps"] = new JsonArray(new JsonObject { ["基本信息"] = baseInfo }) },
            ["skuBase"] = new JsonObject { ["props"] = skuProps, ["skus"] = skus },
            ["apiStack"] = new JsonArray(new JsonObject { ["name"] = "esi", ["value"] = ToJson(stack) }),
        };
    }
}
