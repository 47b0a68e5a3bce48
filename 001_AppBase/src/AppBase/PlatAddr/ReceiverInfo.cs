namespace AppBase.PlatAddr
{
    /// <summary>
    /// 收货人信息
    /// </summary>
    public class ReceiverInfo
    {
        public string Name;
        public string Mobile;
        public string Province;
        public string City;
        public string District;
        public string Street;
        public string Detail;
        public string DistrictId;
        public string StreetId;
    }
}
