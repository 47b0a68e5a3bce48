/*
 * Reads the platform's mall info response and, on success, returns a MallPlatInfo holding the
 * mall's id, name and merchant type, tagged with the mall's own account.
 */
using Logic.Common;
using Newtonsoft.Json.Linq;

namespace Logic.Api
{
	//返回店铺信息 - 成功后返回Mall店铺ID以及昵称
	public class ApiQueryMallInfo : ApiBaseMall<MallPlatInfo>
	{
		public override EApiFunc ApiFunc => EApiFunc.Any;
		public override string Method => "pdd.mall.info.get";
		protected override void OnCallSucceed(JObject j_obj)
		{
			var j_res = j_obj["mall_info_get_response"];
			var r = new MallPlatInfo
			{
				account = Mall.MallAccount,
				mall_id = j_res["mall_id"].Value<string>(),
				nick_name = j_res["mall_name"].Value<string>(),
				merchant_type = j_res["merchant_type"].Value<int>()
			};
			Success(r);
		}
	}
}
