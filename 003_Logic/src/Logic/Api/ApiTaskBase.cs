using System;
using System.Collections.Generic;
using Base.MTask;
using Logic.Common;
using Newtonsoft.Json.Linq;

namespace Logic.Api
{
	//拼多多开放平台接口任务
	public abstract class ApiTask<T> : TaskRetInfo<T>
	{
		public virtual string Method => string.Empty;
		public virtual EApiFunc ApiFunc => EApiFunc.Any;
		public EApiId ApiId = EApiId.Default;
		public Dictionary<string, object> Param = new Dictionary<string, object>();

		protected abstract void OnCallSucceed(JObject j_obj);

		protected override void DoStart()
		{
			DoCall();
		}

		protected void DoCall()
		{
			throw new NotImplementedException("issue 10: PinDuoDuo open platform");
		}
	}

	//带店铺授权的接口任务
	public abstract class ApiBaseMall<T> : ApiTask<T>
	{
		public MallAuthInfo Mall;
	}
}
