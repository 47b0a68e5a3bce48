/*
 * Hands each successful call's parsed JSON response straight to Success, unchanged.
 */
using AppBase;
using Newtonsoft.Json.Linq;

namespace Logic.Api
{
	/// <summary>
	/// 不处理响应结果
	/// </summary>
	public sealed class ApiBaseMall:ApiBaseMall<JObject>
    {
		protected override void OnCallSucceed(JObject j_obj)
		{
			Success(j_obj);
		}
	}
}
