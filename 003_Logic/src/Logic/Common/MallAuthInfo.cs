/*
 * Data holders for a mall account with its tokens, and commit-item id pairs.
 */
using Logic.Api;

namespace Logic.Common
{

	public class MallAuthInfo
	{
		public string MallAccount;
		public string MallPlatId;
		/// <summary>
		/// Pre-created so callers can assign its fields directly.
		/// </summary>
		public AuthInfo AuthInfo = new AuthInfo();
	}

	public class CommitBrief
	{
		public string CommitId;
		public string ItemId;
	}

}
