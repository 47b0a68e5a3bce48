// 1688's mobile offer pages (m.1688.com) and offer descriptions (cbu01.alicdn.com), from the world's "i688".
using System.Text.Json.Nodes;

static partial class Site
{
    public const string AliSession = "cookie2";

    static void I688()
    {
        Handlers["m.1688.com"] = ctx => ctx.Request.Path.StartsWithSegments("/offer") ? OfferPage(ctx) : NotFound(ctx);
        Handlers["cbu01.alicdn.com"] = ctx => ctx.Request.Path.StartsWithSegments("/desc") ? OfferDesc(ctx) : Image(ctx);
    }

    static string OfferId(HttpContext ctx) => Path.GetFileNameWithoutExtension(ctx.Request.Path.Value);

    static Task OfferPage(HttpContext ctx)
    {
        string id = OfferId(ctx);
        var item = World.At("i688", "items", id);
        if (item == null || !Bool(item, "on_sale", true))
            return Html(ctx, "阿里巴巴", "<div class=\"detail-404-image\"></div><p>该商品已下架</p>");
        if (Bool(item, "punish"))
            return Html(ctx, "验证", "<script>var ____tmd____ = true;</script>");
        if (Bool(item, "need_login") && World.SessionAccount(ctx, "i688", AliSession) == null)
        {
            ctx.Response.Redirect("https://login.1688.com/member/signin.htm?Done=" + Uri.EscapeDataString("https://m.1688.com" + ctx.Request.Path));
            return Task.CompletedTask;
        }
        var props = new JsonArray();
        var infoMap = new JsonObject();
        foreach (var sku in Arr(item, "skus"))
        {
            foreach (var spec in Arr(sku, "specs"))
            {
                var prop = props.FirstOrDefault(p => Str(p, "prop") == Str(spec, "key"));
                if (prop == null) props.Add(prop = new JsonObject { ["prop"] = Str(spec, "key"), ["value"] = new JsonArray() });
                if (!Arr(prop, "value").Any(v => Str(v, "name") == Str(spec, "value")))
                    Arr(prop, "value").Add(new JsonObject { ["name"] = Str(spec, "value"), ["imageUrl"] = props.IndexOf(prop) == 0 ? Str(sku, "image") : "" });
            }
            infoMap[string.Join("&gt;", Arr(sku, "specs").Select(s => Str(s, "value")))] = new JsonObject
            {
                ["specId"] = Str(sku, "id"), ["discountPrice"] = ((double)sku["price"]).ToString("0.00"), ["canBookCount"] = sku["stock"]?.DeepClone(),
            };
        }
        JsonObject Node(string type, JsonObject data) => new JsonObject { ["componentType"] = type, ["data"] = data };
        var init = new JsonObject
        {
            ["globalData"] = new JsonObject
            {
                ["hasConsignReation"] = Bool(item, "consign"),
                ["skuModel"] = new JsonObject { ["skuProps"] = props, ["skuInfoMap"] = infoMap },
            },
            ["data"] = new JsonObject
            {
                ["1081181309101"] = Node("@ali/cmod-od-top", new JsonObject
                {
                    ["offerInfoModel"] = new JsonObject { ["offerId"] = id, ["title"] = Str(item, "title") }, ["offerImgList"] = Arr(item, "gallery").DeepClone(),
                }),
                ["1081181309102"] = Node("@ali/cmod-od-wap-offer-title", new JsonObject { ["selledNumber"] = item["sold"]?.DeepClone() }),
                ["1081181309103"] = Node("@ali/cmod-od-wap-offer-logistics", new JsonObject { ["logistics"] = "运费 ¥" + ((double?)item["postage"] ?? 0).ToString("0.00") }),
                ["1081181309104"] = Node("@ali/cmod-od-wap-offer-attribute", new JsonObject
                {
                    ["propsList"] = new JsonArray(Arr(item, "props").Select(p => (JsonNode)new JsonObject { ["name"] = Str(p, "key"), ["value"] = string.Join(",", Arr(p, "values").Select(v => (string)v)) }).ToArray()),
                }),
                ["1081181309105"] = Node("@ali/cmod-odw-basic-description", new JsonObject { ["detailUrl"] = $"https://cbu01.alicdn.com/desc/{id}.js" }),
            },
        };
        return Html(ctx, Str(item, "title") + " - 阿里巴巴", "<script>\nwindow.__INIT_DATA=" + ToJson(init) + "\n</script>");
    }

    static Task OfferDesc(HttpContext ctx)
    {
        var item = World.At("i688", "items", OfferId(ctx));
        if (item == null) return NotFound(ctx);
        string html = "<p>" + Str(item, "desc") + "</p>" + string.Concat(Arr(item, "details").Select(u => $"<img src=\"{(string)u}\"/>"));
        ctx.Response.ContentType = "application/javascript; charset=utf-8";
        return ctx.Response.WriteAsync("var offer_details=" + ToJson(new JsonObject { ["content"] = html }) + ";");
    }
}
