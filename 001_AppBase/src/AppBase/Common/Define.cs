namespace AppBase.Common
{
    public static class Define
    {
        static Define()
        {
            vip_key_six = "YOUR_VIP_KEY";
        }

        public static string vip_key_six { get; private set; }
    }
}
