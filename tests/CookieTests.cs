using Base;
using Xunit;

namespace Tests
{
    public class CookieTests
    {
        [Fact]
        public void CookiesReplaceFilterAndRoundTrip()
        {
            var cookies = new TCookies();
            cookies.SetCookie(new TCookie { Name = "sid", Value = "1", Domain = ".1688.com" });
            cookies.SetCookie(new TCookie { Name = "sid", Value = "2", Domain = "login.1688.com" });
            cookies.SetCookie(new TCookie { Name = "sid", Value = "3", Domain = ".1688.com" });
            cookies.SetCookie(new TCookie { Name = "_nk_", Value = "tb", Domain = ".taobao.com" });
            Assert.Equal(3, cookies.CookieList.Count);

            var ali = cookies.Filter(".1688.com");
            Assert.Equal(new[] { "2", "3" }, ali.CookieList.ConvertAll(c => c.Value));
            Assert.Equal(string.Empty, ali.GetValue("_nk_"));

            var back = TCookies.FromEnt(cookies.GetEnt());
            Assert.Equal("tb", back.GetValue("_nk_"));
            Assert.Equal(".taobao.com", back.CookieList.Find(c => c.Name == "_nk_").Domain);
            Assert.Equal(3, back.CookieList.Count);
            Assert.False(TCookies.FromEnt("not json").HasCookie);
            Assert.False(TCookies.FromEnt(null).HasCookie);
        }
    }
}
