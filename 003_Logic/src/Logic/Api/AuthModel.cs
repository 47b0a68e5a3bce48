/*
 * Token pair and expiry stamps for one app.
 */
using Base;
using Logic.Common;

namespace Logic.Api
{
	public class AuthInfo
	{
		public EApiId ApiId;
		public string RefreshToken;
		public string AccessToken;
		public long AccessExpire;//过期时间戳
		public long RefreshExpire;//过期时间戳
		/// <summary>
		/// Only the access expiry is checked, not the refresh expiry.
		/// </summary>
		public bool IsExpired => AccessExpire < TimeTool.CurrentTimeStamp_S;
	}
}
