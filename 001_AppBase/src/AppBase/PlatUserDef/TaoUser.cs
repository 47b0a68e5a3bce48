using System;
using System.Threading.Tasks;
using Base;
using Base.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AppBase.Common;
using AppBase.PlatAddr;

namespace AppBase.PlatUserDef
{
    public class TaoUser : PlatUser
    {
        private string LastAddrId;

        public override EPlat Plat
        {
            get
            {
                return EPlat.TaoBao;
            }
        }

        public TaoUser(string account) : base(account)
        {

        }

        public override async Task CheckLogin()
        {
            if (StringTool.UnicodeToString(System.Web.HttpUtility.UrlDecode(Cookies.GetValue("_nk_"))) != Account)
            {
                SetIsLogin(false);
                return;
            }

            LightHttp http = CreateHttp("https://i.taobao.com");
            await http.DoGet();

            bool isLogin = http.StatusCode == System.Net.HttpStatusCode.OK && !http.RespUri.Contains("login");
            SetIsLogin(isLogin);
        }

        public async Task<TResult> CallH5Api(string url, string data, string refer = null)
        {
            string h5Token = Cookies.GetValue("_m_h5_tk");
            if (string.IsNullOrEmpty(h5Token))
            {
                return TResult.Error("NoToken");
            }
            h5Token = h5Token.Split('_')[0];

            string appKey = StringTool.RegexExtract(url, "appKey=([0-9]+)");
            if(string.IsNullOrEmpty(appKey))
            {
                return TResult.Error("NoAppKey");
            }

            long time = TimeTool.CurrentTimeStamp_MS;
            string signSource = string.Format("{0}&{1}&{2}&{3}", h5Token, time, appKey, data);
            string sign = Encrypter.md5(signSource).ToLower();

            string signedUrl = string.Format("{0}&t={1}&sign={2}", url, time, sign);

            LightHttp http = CreateHttp(signedUrl);
            http.SetRefer(refer);
            http.AddQueryString("data", StringTool.UrlEncode(data));

            string resp = await http.DoGet();

            if (resp.Contains("SESSION失效") || resp.Contains("Session过期"))
            {
                return TResult.Error("买手号掉线");
            }
            if (resp.Contains("令牌为空") || resp.Contains("令牌过期"))
            {
                string oldToken = Cookies.GetValue("_m_h5_tk");
                Cookies.Merge(http.RespCookies);
                if (Cookies.GetValue("_m_h5_tk") != oldToken)
                {
                    return await CallH5Api(url, data, refer);
                }
            }
            if (resp.Contains("调用成功"))
            {
                return TResult.Succeed(resp);
            }
            return TResult.Error("调用失败");
        }

        public async Task<TResult> CallH5Api(Action<TResult> onFinished, string url, string data, string refer = null)
        {
            TResult ret = await CallH5Api(url, data, refer);
            onFinished?.Invoke(ret);
            return ret;
        }

        /// <summary>设置购物车的默认收货地址</summary>
        public async Task<bool> SetDefaultAddr(ReceiverInfo addr)
        {
            // 验证4级地名是否正确
            if (!TaoBaoAreaMatcher.Instance.PuzzyMatch(addr).Success)
            {
                return false;
            }
            
            // 优先编辑已经编辑过的地址
            if(!string.IsNullOrEmpty(LastAddrId))
            {
                if(await EditAddr(LastAddrId, addr))
                {
                    return true;
                }
                LastAddrId = null;
            }

            TRetInfo<System.Collections.Generic.List<string>> getRet = await GetAddrIDList();
            if(!getRet.Success)
            {
                return false;
            }

            var addrIdList = getRet.Result;

            // 编辑地址簿中的第一次地址
            if (addrIdList != null && addrIdList.Count > 0)
            {
                if(await EditAddr(addrIdList[0], addr))
                {
                    LastAddrId = addrIdList[0];
                    return true;
                }
            }

            // 新地址
            string newId = await AddAddr(addr);
            if (string.IsNullOrEmpty(newId))
            {
                return false;
            }

            LastAddrId = newId;
            return true;
        }

        /// <summary>获取地址簿的ID列表，按照是否是默认地址排序</summary>
        public async Task<TRetInfo<System.Collections.Generic.List<string>>> GetAddrIDList()
        {
            string url = "https://h5api.m.taobao.com/h5/mtop.taobao.mbis.getdeliveraddrlist/1.0/?jsv=2.5.1&appKey=27769795&api=mtop.taobao.mbis.getDeliverAddrList&v=1.0&ecode=1&needLogin=true&dataType=jsonp&type=jsonp&callback=mtopjsonp4";
            string data = "{}";
            TResult apiRet = await CallH5Api(url, data, "https://buy.m.tmall.com/order/addressList.htm");
            if (!apiRet.Success)
            {
                return apiRet.Message;
            }

            try
            {
                System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
                
                string jsonencode = StringTool.RegexExtract(apiRet.Message, ".+?\\((?<json>.*)\\)");
                var json = JObject.Parse(jsonencode);
                var jaddrList = JArray.Parse(json["data"]["returnValue"].Value<string>());

                foreach (var jaddr in jaddrList)
                {
                    string id = jaddr["deliverId"].Value<string>();
                    bool isDefault = jaddr["defaultAddress"].Value<bool>();
                    if (isDefault)
                    {
                        list.Insert(0, id);
                    }
                    else
                    {
                        list.Add(id);
                    }
                }
                return list;
            }
            catch (Exception e)
            {
                GLogger.Exception(e.ToString());
                return "解析失败";
            }
        }

        public async Task<bool> EditAddr(string addrId, ReceiverInfo addr)
        {
            var dict = new System.Collections.Generic.Dictionary<string, object>();
            dict.Add("divisionCode", addr.DistrictId);// 区ID
            dict.Add("townDivisionCode", addr.StreetId);// 街道ID
            dict.Add("detailDivisionCode", string.Empty);
            dict.Add("addressDetail", addr.Detail);// 详细地址
            dict.Add("longitude", string.Empty);
            dict.Add("latitude", string.Empty);
            dict.Add("postCode", string.Empty); // 邮编
            dict.Add("overseaAddress", false);
            dict.Add("fullName", addr.Name);// 姓名
            dict.Add("mobileCode", "86");
            dict.Add("mobile", addr.Mobile);// 手机
            dict.Add("phoneInternationalCode", 86);
            dict.Add("phoneAreaCode", string.Empty);// 电话 区号
            dict.Add("phoneNumber", string.Empty);// 电话 自身
            dict.Add("phoneExtension", string.Empty);// 电话 分机
            dict.Add("defaultDeliverAddress", true);
            dict.Add("acceptAddressName", false);
            dict.Add("province", addr.Province);// 省
            dict.Add("city", addr.City);// 市
            dict.Add("area", addr.District);// 区
            dict.Add("town", addr.Street);// 街名
            dict.Add("deliverId", addrId);

            string url = "https://h5api.m.taobao.com/h5/mtop.taobao.mbis.updatedeliveraddress/1.0/?jsv=2.5.1&appKey=27769795&api=mtop.taobao.mbis.updateDeliverAddress&v=1.0&ecode=1&needLogin=true&timeout=20000&dataType=jsonp&type=jsonp&callback=mtopjsonp9";
            string data = JsonConvert.SerializeObject(dict);
            TResult ret = await CallH5Api(url, data, "https://member1.taobao.com/member/fresh/deliver_address.htm");

            if (!ret.Success)
            {
                return false;
            }

            return true;
        }

        /// <summary>添加收货地址</summary>
        public async Task<string> AddAddr(ReceiverInfo addr)
        {
            var dict = new System.Collections.Generic.Dictionary<string, object>();
            dict.Add("divisionCode", addr.DistrictId);// 区 ID
            dict.Add("townDivisionCode", addr.StreetId);
            dict.Add("detailDivisionCode", string.Empty);
            dict.Add("addressDetail", addr.Detail);
            dict.Add("postCode", string.Empty);
            dict.Add("overseaAddress", false);
            dict.Add("fullName", addr.Name);
            dict.Add("mobileCode", 86);
            dict.Add("mobile", addr.Mobile);
            dict.Add("phoneInternationalCode", 86);
            dict.Add("phoneAreaCode", string.Empty);
            dict.Add("phoneNumber", string.Empty);
            dict.Add("phoneExtension", string.Empty);
            dict.Add("defaultDeliverAddress", true);
            dict.Add("acceptAddressName", false);
            dict.Add("province", addr.Province);
            dict.Add("city", addr.City);
            dict.Add("area", addr.District);
            dict.Add("town", addr.Street);

            string url = "https://h5api.m.taobao.com/h5/mtop.taobao.mbis.insertdeliveraddress/1.0/?jsv=2.5.1&appKey=27769795&api=mtop.taobao.mbis.insertDeliverAddress&v=1.0&ecode=1&needLogin=true&timeout=20000&dataType=jsonp&type=jsonp&callback=mtopjsonp20";
            string data = JsonConvert.SerializeObject(dict);

            TResult ret = await CallH5Api(url, data, "https://member1.taobao.com/member/fresh/deliver_address.htm");
            if (!ret.Success)
            {
                return null;
            }
            try
            {
                return JsonExt.GetValue<string>(JObject.Parse(JsonExt.GetValue<string>(JObject.Parse(StringTool.RegexExtract(ret.Message, ".+?\\((?<json>.*)\\)"))["data"], "returnValue", null)), "deliverId", null);
            }
            catch (Exception e)
            {
                GLogger.Exception(e.ToString());
                return null;
            }
        }
    }
}
