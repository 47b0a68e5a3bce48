/*
 * Maps platform enum values to and from display names, short codes and numeric indexes, and turns
 * item links into a platform plus item id and back. LinkToItem is the single parser: every
 * link-based helper calls it and then either returns one of its outputs or rebuilds a string with
 * ItemToLink, ItemToBrief or the key format. Every method is static and keeps no state.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Base;
using Base.Http;

namespace AppBase.Common
{
	public class PlatTool
	{
		#region ECPlat与字符串之间的转换

		/// <summary>
		/// Returns the Chinese display name. Alimama and DuoDuo have names here but no link format
		/// in ItemToLink.
		/// </summary>
		public static string ECPlatToName(EPlat plat)
		{
			switch (plat)
			{
				case EPlat.PinDD:
					return "拼多多";
				case EPlat.TaoBao:
					return "淘宝";
				case EPlat.I688:
					return "1688";
				case EPlat.Alimama:
					return "阿里妈妈";
				case EPlat.DuoDuo:
					return "多多进宝";
				case EPlat.WeiDian:
					return "微店";
				default:
					return "未知";
			}
		}

		/// <summary>
		/// Each code this returns, and each name from ECPlatToName, maps back to the same platform
		/// through NameToPlat. For example "I6" lowercases to "i6" and matches the I688 check.
		/// </summary>
		public static string ECPlatToBrief(EPlat plat)
		{
			switch (plat)
			{
				case EPlat.PinDD:
					return "pdd";
				case EPlat.TaoBao:
					return "tb";
				case EPlat.I688:
					return "I6";
				case EPlat.Alimama:
					return "al";
				case EPlat.DuoDuo:
					return "dd";
				case EPlat.WeiDian:
					return "wd";
				default:
					return "未知";
			}
		}

		/// <summary>
		/// Lowercases first, so a null name throws. The checks run in order and the first substring
		/// hit wins. "pdd" becomes PinDD through "pd" before the later "dd" check is reached, and
		/// any text containing "16" becomes I688.
		/// </summary>
		public static EPlat NameToPlat(string name)
		{
			name = name.ToLower();
			if (name.Contains("pd") || name.Contains("拼多"))
				return EPlat.PinDD;

			if (name.Contains("tmall") || name.Contains("taobao") || name.Contains("tb") || name.Contains("淘宝"))
				return EPlat.TaoBao;

			if (name.Contains("16") || name.Contains("i6") || name.Contains("阿里巴巴"))
				return EPlat.I688;

			if (name.Contains("wd") || name.Contains("微店"))
				return EPlat.WeiDian;

			if (name.Contains("al") || name.Contains("阿里妈妈"))
				return EPlat.Alimama;

			if (name.Contains("dd") || name.Contains("多多进宝"))
				return EPlat.DuoDuo;

			return EPlat.Unknown;
		}

		/// <summary>
		/// Index 0 is kept for Unknown. IndexToPlat is the exact inverse for 1 to 6.
		/// </summary>
		public static int PlatToIndex(EPlat plat)
		{
			switch (plat)
			{
				case EPlat.PinDD:
					return 1;
				case EPlat.TaoBao:
					return 2;
				case EPlat.I688:
					return 3;
				case EPlat.Alimama:
					return 4;
				case EPlat.DuoDuo:
					return 5;
				case EPlat.WeiDian:
					return 6;
				default:
					return 0;
			}
		}

		public static EPlat IndexToPlat(int idx)
		{
			switch (idx)
			{
				case 1: return EPlat.PinDD;
				case 2: return EPlat.TaoBao;
				case 3: return EPlat.I688;
				case 4: return EPlat.Alimama;
				case 5: return EPlat.DuoDuo;
				case 6: return EPlat.WeiDian;
				default:
					return EPlat.Unknown;
			}
		}
		#endregion

		#region dealing with the link of item, take different tasks from link

		public static bool IsItemLink(string link)
		{
			EPlat plat;
			string id;
			// Only the success flag is used; the platform and id outputs are dropped.
			return LinkToItem(link, out plat, out id);

		}

		/// <summary>
		/// 对商品链接或者链接，获取平台和Id信息
		/// </summary>
		/// <param name="link"></param>
		/// <returns></returns>
		public static bool LinkToItem(string link, out EPlat plat, out string id)
		{
			id = string.Empty;
			plat = EPlat.Unknown;
			if (string.IsNullOrEmpty(link))
				return false;

			if (link.Contains("taobao"))
			{
				Regex r = new Regex(@"(&|\?)id=(?<id>[0-9]+)");
				Match m = r.Match(link);
				// A failed match leaves id null while plat is still set. The final check then
				// reports false.
				id = m.Success ? m.Groups["id"].Value : null;
				plat = EPlat.TaoBao;
			}
			else if (link.Contains("tmall"))
			{
				Regex r = new Regex(@"(&|\?)id=(?<id>[0-9]+)");
				Match m = r.Match(link);
				id = m.Success ? m.Groups["id"].Value : null;
				plat = EPlat.TaoBao;
			}
			else if (link.Contains("yangkeduo"))
			{
				// Unlike the other patterns, this one does not need a preceding '&' or '?'.
				Regex r = new Regex(@"goods_id=(?<id>[0-9]+)");
				Match m = r.Match(link);
				id = m.Success ? m.Groups["id"].Value : null;
				plat = EPlat.PinDD;
			}
			else if (link.Contains("1688"))
			{
				//https://detail.1688.com/offer/578835614474.html?spm=-134.1.0.0.129e4a00A3lQBW
				Regex r = new Regex(@"/(?<id>[0-9]+).html");
				Match m = r.Match(link);
				id = m.Success ? m.Groups["id"].Value : null;
				plat = EPlat.I688;
			}
			else if (link.Contains("weidian"))
			{
				Regex r = new Regex(@"(&|\?)itemID=(?<id>[0-9]+)");
				Match m = r.Match(link);
				id = m.Success ? m.Groups["id"].Value : null;
				plat = EPlat.WeiDian;
			}
			// Both a known platform and a non-empty id are required for true.
			return plat != EPlat.Unknown && !string.IsNullOrEmpty(id);
		}


		public static EPlat LinkToPlat(string link)
		{
			EPlat plat;
			string id;
			// The platform is returned even when no id was found, so a bare taobao link with no id
			// still gives TaoBao.
			LinkToItem(link, out plat, out id);
			return plat;
		}

		public static string LinkToItemId(string link)
		{
			EPlat plat;
			string id;
			// Returns empty for a null or unknown link and null when a platform matched but its id
			// pattern did not.
			LinkToItem(link, out plat, out id);
			return id;
		}


		/// <summary>
		/// 拼接商品连接
		/// </summary>
		/// <param name="plat">对应的平台</param>
		/// <param name="id">商品的ID</param>
		/// <param name="mobile"></param>
		/// <returns></returns>
		public static string ItemToLink(EPlat plat, string id, bool mobile = false)
		{
			// Only PinDD uses http, and only I688 and TaoBao have mobile variants. Alimama, DuoDuo
			// and Unknown fall to the blank URL.
			switch (plat)
			{
				case EPlat.I688:
					return mobile ? ("https://m.1688.com/offer/" + id + ".html") : ("https://detail.1688.com/offer/" + id + ".html");
				case EPlat.PinDD:
					return "http://mobile.yangkeduo.com/goods.html?goods_id=" + id;
				case EPlat.TaoBao:
					return mobile ? ("https://h5.m.taobao.com/awp/core/detail.htm?id=" + id) : ("https://item.taobao.com/item.htm?id=" + id);
				case EPlat.WeiDian:
					return "https://weidian.com/item.html?itemID=" + id;
				default:
					return LightHttp.Blank_Url;
			}
		}

		/// <summary>
		/// 对于已经清理过的手机地址来说，再清理一次是非常必要的
		/// </summary>
		/// <param name="link"></param>
		/// <returns></returns>
		public static string FormatItemLink(string link)
		{
			EPlat plat;
			string id;
			if (!LinkToItem(link, out plat, out id))
				return string.Empty;
			return ItemToLink(plat, id);
		}

		public static string ItemToBrief(EPlat plat, string id)
		{
			return ECPlatToBrief(plat) + "-" + id;
		}

		public static string LinkToBrief(string link)
		{
			EPlat plat;
			string id;
			if (!LinkToItem(link, out plat, out id))
				return string.Empty;
			return ItemToBrief(plat, id);
		}


		public static string ItemToKey(EPlat plat, string id)
		{
			// Uses the enum member name, for example "TaoBao_123". KeyToItem reverses it.
			return string.Format("{0}_{1}", plat, id);
		}

		public static void KeyToItem(string uKey, out EPlat plat, out string id)
		{
			// Enum.Parse throws if the first part is not an EPlat name. The id is only the second
			// underscore-separated part.
			string[] sArr = uKey.Split('_');
			plat = (EPlat)Enum.Parse(typeof(EPlat), sArr[0]);
			id = sArr[1];
		}
		#endregion
	}
}
