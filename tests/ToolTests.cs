using System.IO;
using AppBase.Common;
using JsExt;
using Xunit;

namespace Tests
{
    [Collection("Host")]
    public class ToolTests
    {
        public class ShopSettings { public string Name = "默认"; public int Count; }
        public class MallSettings { public int Count; }

        [Fact]
        public System.Threading.Tasks.Task SettingsAreSavedEncryptedAndReadBack() => Host.Run(async () =>
        {
            string path = UtilFolder.Setting + "/shopsettings.cfg";
            File.Delete(path);
            Assert.Equal("默认", CfgTool.GetSetting<ShopSettings>().Name);

            CfgInst<ShopSettings>.Instance.Name = "棉趣";
            CfgInst<ShopSettings>.SaveConfig();
            Assert.Equal("配置保存成功", Host.Instance.Displayer.Messages[Host.Instance.Displayer.Messages.Count - 1]);
            string saved = File.ReadAllText(path);
            Assert.DoesNotContain("棉趣", saved);
            Assert.Equal("棉趣", CfgTool.GetSetting<ShopSettings>().Name);
            CfgInst<ShopSettings>.SaveConfig(false);
            Assert.NotEqual(saved, File.ReadAllText(path)); // no fixed key and IV: the same settings never encrypt alike

            int messages = Host.Instance.Displayer.Messages.Count;
            CfgMulti<MallSettings>.GetConfigOf("a").Count = 3;
            CfgMulti<MallSettings>.SaveConfigOf("a", false);
            CfgMulti<MallSettings>.GetConfigOf("b").Count = 4;
            Assert.Equal(messages, Host.Instance.Displayer.Messages.Count);
            Assert.Equal(3, CfgTool.GetSetting<MallSettings>("MallSettings_a").Count);
            Assert.Equal(0, CfgTool.GetSetting<MallSettings>("MallSettings_b").Count);
            CfgMulti<MallSettings>.DeleteConfigOf("a");
            Assert.False(File.Exists(UtilFolder.Setting + "/mallsettings_a.cfg"));
            Assert.Equal(0, CfgMulti<MallSettings>.GetConfigOf("a").Count);
            CfgMulti<MallSettings>.GetConfigOf(null).Count = 5;
            CfgMulti<MallSettings>.SaveConfigOf(null, false);
            Assert.Equal(5, CfgTool.GetSetting<MallSettings>().Count);
            CfgMulti<MallSettings>.DeleteConfigOf(null);
            Assert.Equal(0, CfgMulti<MallSettings>.GetConfigOf(string.Empty).Count);

            File.WriteAllText(path, "not encrypted at all");
            Assert.Equal("默认", CfgTool.GetSetting<ShopSettings>().Name);
            CfgTool.DeleteSetting<ShopSettings>();
            Assert.False(File.Exists(path));
        });

        [Fact]
        public void CsvIsReadWithAndWithoutHeaders()
        {
            const string text = "id,name,on,price\r\n1,\"棉, T恤\",true,29.9\n2,\"说 \"\"好\"\"\n第二行\",0,x\n\n3,,,";
            var rows = new CsvReader(text);
            Assert.Equal(4, rows.RecordNumber);
            Assert.Equal("棉, T恤", rows.GetString(1, 1));
            Assert.Equal("说 \"好\"\n第二行", rows.GetString(2, 1));
            Assert.Equal(29.9f, rows.GetFloat(1, 3));
            Assert.Equal(0f, rows.GetFloat(2, 3));
            Assert.Equal(2, rows.GetData<int>(2, 0));
            Assert.Equal(0, rows.GetData<int>(2, 1));
            Assert.Equal(string.Empty, rows.GetString(9, 0));
            Assert.Equal(string.Empty, rows.GetString(1, 9));

            string file = Path.GetTempFileName();
            File.WriteAllText(file, text);
            var table = new CsvFileReader(file, true);
            Assert.Equal(3, table.RecordNumber);
            Assert.Equal(1, table.GetInt(0, "id"));
            Assert.True(table.GetBool(0, "on"));
            Assert.False(table.GetBool(1, "on"));
            Assert.False(table.GetBool(2, "on"));
            Assert.Equal(0, table.GetInt(1, "price"));
            Assert.Equal(0, table.GetInt(0, "missing"));
            Assert.False(table.GetBool(9, "on"));
            Assert.Equal(string.Empty, rows.GetString(0, "id"));
            Assert.Equal(0, new CsvFileReader(file + ".missing", true).RecordNumber);
            File.Delete(file);
        }

        [Fact]
        public void StringsAreEncodedForUrlsAndUnicode()
        {
            Assert.Equal("a+b%E4%B8%AD", StringTool.UrlEncode("a b中"));
            Assert.Equal("\\u0061\\u4e2d", StringTool.StringToUnicode("a中"));
            Assert.Equal("a中", StringTool.UnicodeToString(StringTool.StringToUnicode("a中")));
            Assert.Equal("棉 趣", StringTool.RegexExtractJsonValue("{\"id\": 1, \"nickname\" : \"棉 趣\"}", "nickname"));
        }

        [Fact]
        public void JavaScriptFunctionsAreCalled()
        {
            const string script = "function sign(token, t, data) { return token + '&' + t + '&' + data.length; } function boom() { throw new Error('x'); }";
            Assert.Equal("tk&12&3", JsHelper.ExecuteScript<string>(script, "sign", "tk", 12, "abc"));
            Assert.Null(JsHelper.ExecuteScript<string>(script, "boom"));

            string file = Path.GetTempFileName();
            File.WriteAllText(file, "function add(a, b) { return a + b; }");
            Assert.Equal(5, JsHelper.ExecuteFile<int>(file, "add", 2, 3));
            File.Delete(file);
        }
    }
}
