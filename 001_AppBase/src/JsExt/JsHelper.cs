using System;
using Base;
using JavaScriptEngineSwitcher.Core;
using JavaScriptEngineSwitcher.V8;

namespace JsExt
{
	public static class JsHelper
	{
		public static T ExecuteScript<T>(string jsCode, string func, params object[] args)
		{
			try
			{
				using (IJsEngine jsEngine = new V8JsEngine())
				{
					jsEngine.Execute(jsCode);
					return jsEngine.CallFunction<T>(func, args);
				}
			}
			catch (Exception e)
			{
				GLogger.Exception(e.ToString());
			}

			return default(T);
		}

		public static T ExecuteFile<T>(string jsFilePath, string func, params object[] args)
		{
			return ExecuteScript<T>(SafeFile.ReadAllText(jsFilePath), func, args);
		}
	}
}
