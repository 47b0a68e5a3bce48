/*
 * Holds two static settings, vip_key_six and vip_url_six, which the static constructor fills
 * before first use, and helpers that return completed tasks.
 */
namespace AppBase.Common
{
    using System.Threading.Tasks;

    public static class Define
    {
        static Define()
        {
            vip_key_six = "YOUR_VIP_KEY";
            vip_url_six = "https://api.vip-item-data.invalid/pdd/goods";
        }

        public static string vip_key_six { get; private set; }

        public static string vip_url_six { get; private set; }

        public static Task EmptyTask()
        {
            return Task.FromResult(0);
        }

        public static Task<T> EmptyTask<T>(T result)
        {
            return Task.FromResult(result);
        }
    }
}
