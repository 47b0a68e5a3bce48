/*
 * API task that succeeds with the raw response JSON, unchanged.
 */
using Newtonsoft.Json.Linq;

namespace Logic.Api
{
	public sealed class ApiTask : ApiTask<JObject>
	{
		protected override void OnCallSucceed(JObject j_obj)
		{
			Success(j_obj);
		}
	}
}
