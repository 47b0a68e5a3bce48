// PinDuoDuo's mobile site (mobile.yangkeduo.com) and the VIP item-data service, from the world's "pindd" and "vip".
using System.Text.Json.Nodes;

static partial class Site
{
    public const string PinSession = "PDDAccessToken";

    static void PinDD()
    {
        Handlers["mobile.yangkeduo.com"] = async ctx =>
        {
            switch (ctx.Request.Path.Value)
            {
                case "/goods.html":
                    await PinGoodsPage(ctx);
                    break;
                case "/login.html":
                    await Html(ctx, "登录", "<input id=\"user-mobile\"/><input id=\"input-password\" type=\"password\"/>");
                    break;
                case "/proxy/api/login_mobile":
                    await PinLogin(ctx);
                    break;
                case "/personal.html":
                case "/personal_profile.html":
                    await PinPersonal(ctx, ctx.Request.Path == "/personal_profile.html");
                    break;
                default:
                    ctx.Response.StatusCode = 404;
                    break;
            }
        };
    }

    static Task PinGoodsPage(HttpContext ctx)
    {
        var item = World.At("pindd", "items", ctx.Request.Query["goods_id"]);
        if (item == null)
            return Html(ctx, "拼多多", "<p>商品不存在</p>");
        JsonNode data;
        if (Bool(item, "punish"))
            data = null;
        else if (Bool(item, "need_login") && World.SessionAccount(ctx, "pindd", PinSession) == null)
            data = new JsonObject { ["store"] = new JsonObject { ["initDataObj"] = new JsonObject { ["needLogin"] = true } } };
        else
            data = new JsonObject { ["store"] = new JsonObject { ["initDataObj"] = PinInitData(ctx.Request.Query["goods_id"], item) } };
        return Html(ctx, Str(item, "title"), "<script>window.rawData=" + ToJson(data) + ";</script>");
    }

    static JsonObject PinInitData(string id, JsonNode item)
    {
        bool onSale = Bool(item, "on_sale", true);
        var skus = new JsonArray();
        foreach (var sku in Arr(item, "skus"))
        {
            var specs = new JsonArray();
            foreach (var spec in Arr(sku, "specs"))
                specs.Add(new JsonObject { ["spec_key"] = Str(spec, "key"), ["spec_value"] = Str(spec, "value") });
            skus.Add(new JsonObject
            {
                ["skuID"] = Str(sku, "id"), ["isOnsale"] = Bool(sku, "on_sale", true) ? 1 : 0, ["thumbUrl"] = Str(sku, "image"),
                ["groupPrice"] = sku["price"]?.DeepClone(), ["quantity"] = sku["stock"]?.DeepClone(), ["specs"] = specs,
            });
        }
        var details = new JsonArray();
        foreach (var url in Arr(item, "details")) details.Add(new JsonObject { ["url"] = url.DeepClone() });
        var props = new JsonArray();
        foreach (var p in Arr(item, "props")) props.Add(new JsonObject { ["key"] = Str(p, "key"), ["values"] = p["values"]?.DeepClone() });
        var mall = item["mall"];
        return new JsonObject
        {
            ["goods"] = new JsonObject
            {
                ["goodsID"] = id, ["goodsName"] = Str(item, "title"), ["goodsDesc"] = Str(item, "desc"),
                ["isOnSale"] = onSale, ["status"] = onSale ? 1 : 5, ["statusExplain"] = onSale ? "" : "商品已下架",
                ["catID"] = Str(item, "cate"), ["catID3"] = Str(item, "cate3", "0"), ["catID4"] = Str(item, "cate"),
                ["sideSalesTip"] = "已拼" + (int?)item["sold"] + "件", ["goodsProperty"] = props,
                ["thumbUrl"] = Str(item, "thumb"), ["topGallery"] = Arr(item, "gallery").DeepClone(), ["detailGallery"] = details,
                ["skus"] = skus,
            },
            ["mall"] = new JsonObject
            {
                ["mallName"] = Str(mall, "name"), ["mallID"] = Str(mall, "id"),
                ["goodsNum"] = mall?["goods_num"]?.DeepClone(), ["salesTip"] = "已拼" + (int?)mall?["sold"] + "件",
            },
        };
    }

    static void Vip()
    {
        Handlers["api.vip-item-data.invalid"] = ctx =>
        {
            var key = World.At("vip", "keys", ctx.Request.Query["key"]);
            if (ctx.Request.Path.Value != "/pdd/goods")
                ctx.Response.StatusCode = 404;
            else if (!Bool(key, "paid"))
                return Json(ctx, new JsonObject { ["code"] = 403, ["msg"] = "VIP密钥无效或未付费" });
            else if (World.At("pindd", "items", ctx.Request.Query["goods_id"]) is JsonNode item)
                return Json(ctx, new JsonObject { ["code"] = 0, ["data"] = VipData(ctx.Request.Query["goods_id"], item) });
            else
                return Json(ctx, new JsonObject { ["code"] = 404, ["msg"] = "商品不存在" });
            return Task.CompletedTask;
        };
    }

    static JsonObject VipData(string id, JsonNode item)
    {
        var skus = new JsonArray();
        foreach (var sku in Arr(item, "skus"))
        {
            var specs = new JsonArray();
            foreach (var spec in Arr(sku, "specs"))
                specs.Add(new JsonObject { ["pname"] = Str(spec, "key"), ["values"] = new JsonObject { ["vname"] = Str(spec, "value") } });
            skus.Add(new JsonObject
            {
                ["id"] = Str(sku, "id"), ["is_sale"] = Bool(sku, "on_sale", true) ? 1 : 0, ["sku_url"] = Str(sku, "image"),
                ["group_price"] = sku["price"]?.DeepClone(), ["quantity"] = sku["stock"]?.DeepClone(), ["specs"] = specs,
            });
        }
        return new JsonObject
        {
            ["goods_id"] = id, ["title"] = Str(item, "title"), ["desc"] = Str(item, "desc"), ["sold_total"] = item["sold"]?.DeepClone(),
            ["cate_id"] = Str(item, "cate"), ["properties"] = Arr(item, "props").DeepClone(), ["thumb"] = Str(item, "thumb"),
            ["main_figures"] = Arr(item, "gallery").DeepClone(), ["detail_figuers"] = Arr(item, "details").DeepClone(), ["sku_products"] = skus,
        };
    }
}
