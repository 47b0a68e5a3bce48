/*
 * Exchanges an authorization code for tokens: DoStart sends the code through DoCall, and the
 * success handler copies the token-create response fields into a MallAuthInfo returned via
 * Success.
 */
using Newtonsoft.Json.Linq;

namespace Logic.Api
{
	public class ApiCreateToken : ApiTask<Common.MallAuthInfo>
	{
		public string Code;

		public override string Method => "pdd.pop.auth.token.create";

		protected override void DoStart()
		{
			// Code must be assigned before the task starts.
			Param["code"] = Code;
			DoCall();
		}

		protected override void OnCallSucceed(JObject j_obj)
		{
			var j_token = j_obj["pop_auth_token_create_response"];


			var authinfo = new Common.MallAuthInfo();

			authinfo.MallAccount = (string)j_token["owner_name"];
			authinfo.MallPlatId = (string)j_token["owner_id"];
			// ApiId comes from this task, not from the response.
			authinfo.AuthInfo.ApiId = ApiId;
			authinfo.AuthInfo.RefreshToken = (string)j_token["refresh_token"];
			authinfo.AuthInfo.RefreshExpire = j_token["refresh_token_expires_at"].Value<long>();
			authinfo.AuthInfo.AccessToken = (string)j_token["access_token"];
			authinfo.AuthInfo.AccessExpire = j_token["expires_at"].Value<long>();

			Success(authinfo);
		}
	}
}
