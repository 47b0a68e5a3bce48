namespace Logic.Common
{
	//店铺在平台上的信息
	public class MallPlatInfo
	{
		public string account;
		public string mall_id;
		public string nick_name;
		public int merchant_type;
	}
}
