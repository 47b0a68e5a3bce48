/*
 * Builds fixed folder paths under ProcTool.ProgramFolder and creates any that are missing. This
 * happens once, in the static constructor, the first time any field is used.
 */
using System.IO;

namespace AppBase.Common
{
	public static class UtilFolder
	{
		public static string CefCache;
		public static string Config;
		public static string UserData;
		public static string LocalDB;
		public static string Setting;
		static UtilFolder()
		{
			CefCache = ProcTool.ProgramFolder + "/CefCache";
			Config = ProcTool.ProgramFolder + "/config";
			UserData = ProcTool.ProgramFolder + "/user";
			LocalDB = UserData + "/db";
			Setting = UserData + "/settings";
			// Directory.CreateDirectory also creates parent folders, so creating LocalDB first
			// creates UserData as well.
			if (!Directory.Exists(LocalDB))
				Directory.CreateDirectory(LocalDB);
			if (!Directory.Exists(Config))
				Directory.CreateDirectory(Config);
			if (!Directory.Exists(UserData))
				Directory.CreateDirectory(UserData);
			if (!Directory.Exists(CefCache))
				Directory.CreateDirectory(CefCache);
			if (!Directory.Exists(Setting))
				Directory.CreateDirectory(Setting);
		}
	}
}
