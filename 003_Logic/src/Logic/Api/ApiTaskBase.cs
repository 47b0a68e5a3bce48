using System;
using System.Collections.Generic;
using System.Linq;
using AppBase.Common;
using Base;
using Base.Http;
using Base.MTask;
using Logic.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Logic.Api
{
	//拼多多开放平台接口任务: 向路由提交Method与Param, 带应用的client_id/时间戳/签名
	public abstract class ApiTask<T> : TaskRetInfo<T>
	{
		public static string Router = "https://gw-api.pinduoduo.com/api/router";

		public virtual string Method { get; set; }
		public virtual EApiFunc ApiFunc => EApiFunc.Any;
		public EApiId ApiId = EApiId.Default;
		public Dictionary<string, object> Param = new Dictionary<string, object>();

		//调用所带的授权(店铺接口)
		protected virtual AuthInfo Auth => null;

		protected abstract void OnCallSucceed(JObject j_obj);

		protected override void DoStart()
		{
			DoCall();
		}

		protected async void DoCall()
		{
			ApiApp app;
			if (!CfgInst<ApiSettings>.Instance.Apps.TryGetValue(Auth == null ? ApiId : Auth.ApiId, out app))
			{
				Fail("没有配置开放平台应用");
				return;
			}
			var param = new SortedDictionary<string, string>(StringComparer.Ordinal);
			foreach (var p in Param)
			{
				param[p.Key] = p.Value as string ?? JsonConvert.SerializeObject(p.Value);
			}
			param["type"] = Method;
			param["client_id"] = app.ClientId;
			param["timestamp"] = TimeTool.CurrentTimeStamp_S.ToString();
			param["data_type"] = "JSON";
			if (Auth != null)
			{
				param["access_token"] = Auth.AccessToken;
			}
			string signSource = app.ClientSecret + string.Concat(param.Select(p => p.Key + p.Value)) + app.ClientSecret;
			param["sign"] = Encrypter.md5(signSource).ToUpper();

			var http = new LightHttp(Router);
			string content = await http.DoPostForm(param.ToDictionary(p => p.Key, p => (object)p.Value));
			JObject j_obj;
			try
			{
				j_obj = JObject.Parse(content);
			}
			catch (Exception)
			{
				Fail("接口调用失败: " + http.StatusCode + " " + http.ErrorMessage);
				return;
			}
			if (j_obj["error_response"] != null)
			{
				Fail(j_obj["error_response"].GetValue<string>("error_msg"));
				return;
			}
			OnCallSucceed(j_obj);
		}
	}

	//带店铺授权的接口任务
	public abstract class ApiBaseMall<T> : ApiTask<T>
	{
		public MallAuthInfo Mall;

		protected override AuthInfo Auth => Mall.AuthInfo;
	}
}
