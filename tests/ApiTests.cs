using System.Threading.Tasks;
using AppBase.Common;
using Logic.Api;
using Logic.Common;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    [Collection("Host")]
    public class ApiTests
    {
        static void UseApp() =>
            CfgInst<ApiSettings>.Instance.Apps[EApiId.Default] = new ApiApp { ClientId = "pdd-client-1", ClientSecret = "pdd-secret-1" };

        static async Task<MallAuthInfo> TokenFor(string code)
        {
            var task = new ApiCreateToken { Code = code };
            await task.AwaitDrive();
            Assert.True(task.IsSuccess, task.RetError);
            return task.RetValue;
        }

        [Fact]
        public Task TokenFromACodeThenTheShopsInfo() => Host.Run(async () =>
        {
            UseApp();
            try
            {
                var mall = await TokenFor("code-5001");
                Assert.Equal("pdd5001mall", mall.MallAccount);
                Assert.Equal("5001", mall.MallPlatId);
                Assert.Equal(EApiId.Default, mall.AuthInfo.ApiId);
                Assert.NotEmpty(mall.AuthInfo.AccessToken);
                Assert.NotEmpty(mall.AuthInfo.RefreshToken);
                Assert.True(mall.AuthInfo.RefreshExpire > mall.AuthInfo.AccessExpire);
                Assert.False(mall.AuthInfo.IsExpired);

                var info = new ApiQueryMallInfo { Mall = mall };
                await info.AwaitDrive();
                Assert.True(info.IsSuccess, info.RetError);
                Assert.Equal("pdd5001mall", info.RetValue.account);
                Assert.Equal("5001", info.RetValue.mall_id);
                Assert.Equal("棉趣服饰旗舰店", info.RetValue.nick_name);
                Assert.Equal(3, info.RetValue.merchant_type);

                var raw = new ApiBaseMall { Method = "pdd.mall.info.get", Mall = mall };
                await raw.AwaitDrive();
                Assert.Equal(5001, raw.RetValue["mall_info_get_response"].Value<long>("mall_id"));
            }
            finally
            {
                Sites.Reset();
            }
        });

        [Fact]
        public Task RawCallsAndRefusedCodes() => Host.Run(async () =>
        {
            UseApp();
            try
            {
                var raw = new ApiTask { Method = "pdd.pop.auth.token.create" };
                raw.Param["code"] = "code-5001";
                await raw.AwaitDrive();
                Assert.True(raw.IsSuccess, raw.RetError);
                Assert.Equal("5001", raw.RetValue["pop_auth_token_create_response"].Value<string>("owner_id"));

                var refused = new ApiCreateToken { Code = "code-5001" };
                await refused.AwaitDrive();
                Assert.False(refused.IsSuccess);
                Assert.Equal("授权码无效或已使用", refused.RetError);
            }
            finally
            {
                Sites.Reset();
            }
        });
    }
}
