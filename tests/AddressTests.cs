using System.Linq;
using System.Threading.Tasks;
using AppBase.PlatAddr;
using AppBase.PlatUserDef;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    [Collection("Host")]
    public class AddressTests
    {
        static ReceiverInfo Receiver(string name, string street = "西溪") => new ReceiverInfo
        {
            Name = name, Mobile = "13700000000", Province = "浙江", City = "杭州", District = "西湖", Street = street, Detail = "文三路 1 号",
        };

        static JArray Book() => (JArray)Sites.World()["taobao"]["accounts"]["tb_buyer_01"]["addresses"];

        const string TwoAddresses = "{\"taobao\":{\"accounts\":{\"tb_buyer_01\":{\"addresses\":[" +
            "{\"deliverId\":\"A1\",\"fullName\":\"旧一\",\"defaultAddress\":false},{\"deliverId\":\"A2\",\"fullName\":\"旧二\",\"defaultAddress\":true}]}}}}";

        [Fact]
        public Task SetsTheDefaultAddressOfTheBuyer() => Host.Run(async () =>
        {
            Sites.Merge(TwoAddresses);
            var user = TaoBaoTests.LoggedInBuyer();
            try
            {
                Assert.True(await user.SetDefaultAddr(Receiver("张三")));
                var a2 = Book().First(a => (string)a["deliverId"] == "A2");
                Assert.Equal("张三", (string)a2["fullName"]);
                Assert.Equal("330106", (string)a2["divisionCode"]);
                Assert.Equal("330106004", (string)a2["townDivisionCode"]);
                Assert.Equal("浙江", (string)a2["province"]);
                Assert.Equal("文三路 1 号", (string)a2["addressDetail"]);
                Assert.True((bool)a2["defaultAddress"]);

                // the remembered address is edited next time, whatever the book's order
                Sites.Merge("{\"taobao\":{\"accounts\":{\"tb_buyer_01\":{\"addresses\":[{\"deliverId\":\"A1\",\"defaultAddress\":true},{\"deliverId\":\"A2\",\"fullName\":\"张三\",\"defaultAddress\":false}]}}}}");
                Assert.True(await user.SetDefaultAddr(Receiver("李四")));
                var book = Book();
                Assert.Equal("李四", (string)book[1]["fullName"]);
                Assert.False((bool)book[0]["defaultAddress"]);
            }
            finally
            {
                await TaoUserMgr.Instance.DeleteUser("tb_buyer_01");
                Sites.Reset();
            }
        });

        [Fact]
        public Task AddsAnAddressToAnEmptyBookWithAnExpiredToken() => Host.Run(async () =>
        {
            var user = TaoBaoTests.LoggedInBuyer("tb-old-token", 1000);
            try
            {
                Assert.True(await user.SetDefaultAddr(Receiver("王五")));
                var book = Book();
                Assert.Single(book);
                Assert.Equal("王五", (string)book[0]["fullName"]);
                Assert.Equal("330106004", (string)book[0]["townDivisionCode"]);
                Assert.True((bool)book[0]["defaultAddress"]);
                Assert.NotEqual("tb-old-token", user.Cookies.GetValue("_m_h5_tk").Split('_')[0]);

                // an answer that refuses the token without a new one is not asked again
                using (var site = new Loopback())
                {
                    site.Routes["/h5"] = r => Loopback.Write(r, "mtopjsonp1({\"ret\":[\"FAIL_SYS_TOKEN_EXOIRED::令牌过期\"]})");
                    Assert.False(await user.CallH5Api(site.Url + "h5?appKey=12574478", "{}"));
                    Assert.Single(site.Requests);
                }
            }
            finally
            {
                await TaoUserMgr.Instance.DeleteUser("tb_buyer_01");
                Sites.Reset();
            }
        });

        [Fact]
        public Task UnmatchedPlacesAndLostSessionsAreRefused() => Host.Run(async () =>
        {
            Sites.Merge(TwoAddresses);
            var user = TaoBaoTests.LoggedInBuyer();
            try
            {
                var wrong = Receiver("赵六", "不存在街道");
                Assert.False(TaoBaoAreaMatcher.Instance.PuzzyMatch(wrong).Success);
                Assert.Null(wrong.StreetId);
                Assert.False(await user.SetDefaultAddr(wrong));
                Assert.Equal("旧二", (string)Book()[1]["fullName"]);

                Sites.Merge("{\"taobao\":{\"accounts\":{\"tb_buyer_01\":{\"sessions\":[]}}}}");
                var list = await user.GetAddrIDList();
                Assert.False(list.Success);
                Assert.Equal("买手号掉线", list.Message);
            }
            finally
            {
                await TaoUserMgr.Instance.DeleteUser("tb_buyer_01");
                Sites.Reset();
            }
        });
    }
}
