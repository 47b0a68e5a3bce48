using System.Collections.Generic;

namespace Logic.Common
{
	//开放平台上注册的应用
	public class ApiApp
	{
		public string ClientId;
		public string ClientSecret;
	}

	//各应用的client_id与client_secret, 按EApiId保存在设置(CfgInst)中
	public class ApiSettings
	{
		public Dictionary<EApiId, ApiApp> Apps = new Dictionary<EApiId, ApiApp>();
	}
}
