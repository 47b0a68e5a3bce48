/*
 * Static string helpers for validating input, splitting and matching words, measuring text width
 * with wide characters counted as two, converting between text and numbers, extracting regex
 * groups, and parsing Chinese listing text for dates, sales counts and delivery times. The
 * extraction helpers share RegexExtract, which returns capture group 1 of the first match or
 * empty. The listing parsers catch all exceptions and return 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Text.RegularExpressions;
using System.Globalization;
using Base;
using System.Web;

namespace AppBase.Common
{
	public static class StringTool
	{
		public static bool IsInteger(string str)
		{
			if (string.IsNullOrEmpty(str))
				return false;
			Regex reg1 = new Regex("[^0-9]");
			// True only if every character is an ASCII digit, so a sign or a decimal point fails.
			return !reg1.IsMatch(str);
		}

		public static bool IsFloat(string str)
		{
			if (string.IsNullOrEmpty(str))
				return false;
			Regex reg1 = new Regex("[^0-9\\.]");
			// Only the character set is checked, so digits and dots in any arrangement pass.
			return !reg1.IsMatch(str);
		}

		public static bool IsUrl(string str)
		{
			// The catch covers the NullReferenceException thrown by Trim on a null input.
			try
			{
				str = str.Trim();
				string pattern = @"^http(s)?://([\w-]+\.)+[\w-]+(/[\w- ./?%&=]*)?$";
				return Regex.IsMatch(str, pattern);
			}
			catch
			{
				return false;
			}
		}


		public static bool IsIp(string ret)
		{
			// The pattern is not anchored, so text merely containing four dotted numbers passes as
			// long as it starts with a digit.
			return Regex.Match(ret, @"[0-9]+\.[0-9]+\.[0-9]+\.[0-9]+").Success && char.IsNumber(ret.First());
		}

		public static bool IsMobile(string str)
		{
			// An 11-character string made only of digits.
			return IsInteger(str) && str.Length == 11;
		}

		/// <summary>
		/// 合并字符串
		/// </summary>
		/// <param name="separator"></param>
		/// <param name="arr"></param>
		/// <returns></returns>
		public static string Combine(char separator, params string[] arr)
		{
			List<string> lst = new List<string>();
			lst.AddRange(arr);
			// Null and empty entries are dropped, so Combine(',', "a", "", null, "b") gives "a,b".
			lst.RemoveAll(o => string.IsNullOrEmpty(o));
			return string.Join(separator.ToString(), lst.ToArray());
		}

		/// <summary>
		/// 翻转字符串
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		public static string ReverseString(string str)
		{
			char[] charArr = str.ToCharArray();
			Array.Reverse(charArr);
			return new string(charArr);
		}

		/// <summary>
		///  全换计算
		/// </summary>
		/// <param name="str"></param>
		/// <param name="tgt"></param>
		/// <param name="srcs"></param>
		/// <returns></returns>
		public static string ReplaceString(string str, string tgt, params string[] srcs)
		{
			foreach (string src in srcs)
			{
				// Empty sources are skipped because String.Replace throws on an empty old value.
				// Each replacement runs on the result of the one before.
				if (!string.IsNullOrEmpty(src))
					str = str.Replace(src, tgt);
			}
			return str;
		}

		public static string[] SplitString(string str, List<char> spliters)
		{
			if (spliters == null || spliters.Count == 0)
				return new string[0];
			// Uses the first separator that actually splits the text. With [',' , ';'], "a;b,c"
			// gives ["a;b","c"]. If no separator splits it, the result is an empty array, not the
			// whole string.
			foreach (char c in spliters)
			{
				string[] arr = str.Split(c);
				if (arr.Length > 1)
					return arr;
			}
			return new string[0];
		}


		public static bool ContainsWord(this string str, params string[] words)
		{
			return !string.IsNullOrEmpty(FindWord(str, words));
		}


		public static string FindWord(string str, params string[] words)
		{
			if (string.IsNullOrEmpty(str))
				return null;
			if (words == null || words.Length == 0)
				return null;
			// Returns the first entry in the words array that occurs in the text, not the one at
			// the earliest position.
			foreach (string pat in words)
			{
				if (!string.IsNullOrEmpty(pat) && str.Contains(pat))
					return pat;
			}
			return null;
		}

		/// <summary>
		///  whether the str1 is included in str2, or str2 is include in str1
		/// </summary>
		/// <param name="str1"></param>
		/// <param name="str2"></param>
		/// <param name="partRepeat"></param>
		/// <returns></returns>
		public static bool IsPuzzyMatch(string str1, string str2, int partRepeat = 0)
		{
			if (string.IsNullOrEmpty(str1) || string.IsNullOrEmpty(str2))
				return false;
			if (str1.Contains(str2) || str2.Contains(str1))
				return true;

			if (partRepeat <= 0)
				return false;

			// Counts shared characters as a multiset: each match removes one copy from the second
			// list. For "abc" and "bcd" with partRepeat 2 the count is 2, so the result is true.
			List<char> firstChs = str1.ToList();
			List<char> secondChs = str2.ToList();
			int repeatCount = 0;
			foreach (char c in firstChs)
			{
				if (secondChs.Contains(c))
				{
					secondChs.Remove(c);
					repeatCount++;
				}
			}
			return repeatCount >= partRepeat || repeatCount == str1.Length || repeatCount == str2.Length;
		}

		public static int Utf8Length(this string str)
		{
			if (string.IsNullOrEmpty(str))
				return 0;
			int length = 0;
			for (int i = 0; i < str.Length; i++)
			{
				// Each UTF-16 char that needs more than one UTF-8 byte counts as 2. For example
				// "a中" gives 3.
				if (Encoding.UTF8.GetBytes(str.Substring(i, 1)).Length > 1)
					length += 2;
				else length += 1;
			}
			return length;
		}

		public static string Utf8Cut(string str, int length)
		{
			int totalLen = 0;
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < str.Length; i++)
			{
				if (Encoding.UTF8.GetBytes(str.Substring(i, 1)).Length > 1)
					totalLen += 2;
				else totalLen += 1;
				// Stops before the char that would pass the limit. Utf8Cut("a中b", 2) returns "a",
				// because 中 would bring the total to 3.
				if (totalLen > length)
					break;
				sb.Append(str[i]);
			}
			return sb.ToString();
		}

		public static string DicToString(Dictionary<string, string> dic)
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, string> kp in dic)
			{
				// Every pair starts with CRLF, so non-empty output begins with a line break.
				sb.Append("\r\n" + kp.Key + "=" + kp.Value);
			}
			return sb.ToString();
		}

		/// <summary>
		/// 字符串转换为Unicode编码方法
		/// </summary>
		/// <param name="str">需要转换为Unicode编码的字符串</param>
		/// <returns>返回已经转换好的Unicode编码字符串</returns>
		public static string StringToUnicode(string str)
		{
			StringBuilder strResult = new StringBuilder();
			if (!string.IsNullOrEmpty(str))
			{
				for (int i = 0; i < str.Length; i++)
				{
					strResult.Append("\\u");
					strResult.Append(((int)str[i]).ToString("x4"));
				}
			}
			return strResult.ToString();
		}

		/// <summary>
		/// Unicode编码转字符串
		/// </summary>
		/// <param name="unicode">需要转换的Unicode编码</param>
		/// <returns>返回转换后的字符串</returns>
		public static string UnicodeToString(string unicode)
		{
			Regex reg = new Regex(@"\\u([0-9a-fA-F]{4})", RegexOptions.Compiled);
			return reg.Replace(unicode, m =>
			{
				short s;
				// A hex parse into short accepts the full four-digit range as a bit pattern, and
				// the cast restores the char. Sequences not matched by the pattern stay as they
				// are.
				if (short.TryParse(m.Groups[1].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out s))
				{
					return "" + (char)s;
				}
				return m.Value;
			});
		}

		public static float StringToFloat(string value, double multipy = 1)
		{
			if (string.IsNullOrEmpty(value))
				return 0;
			return (float)(Convert.ToDouble(value) * multipy);
		}

		public static int StringToInt(string value, double multiply = 1)
		{
			if (string.IsNullOrEmpty(value))
				return 0;
			// Convert.ToInt32 on a decimal rounds half to even: "2.5" gives 2, and "0.125" times
			// 100 gives 12.
			return Convert.ToInt32(Convert.ToDecimal(Convert.ToDouble(value) * multiply));
		}

		public static string RegexExtract(string input, string pattern)
		{
			if (string.IsNullOrEmpty(input))
				return string.Empty;
			if (string.IsNullOrEmpty(pattern))
				pattern = string.Empty;

			Match matched = Regex.Match(input, pattern);
			if (!matched.Success)
				return string.Empty;
			else
				return matched.Groups[1].Value;
		}

		public static string RegexExtractLast(string input, string pattern)
		{
			if (string.IsNullOrEmpty(input))
				return string.Empty;
			if (string.IsNullOrEmpty(pattern))
				pattern = string.Empty;

			Match matched = Regex.Match(input, pattern);
			if (!matched.Success)
				return string.Empty;
			// Walks every later match and keeps group 1 of the last one.
			var curr = matched.NextMatch();
			while (curr.Success)
			{
				matched = curr;
				curr = matched.NextMatch();
			}
			return matched.Groups[1].Value;
		}

		public static string RegexExtractJsonValue(string json, string key)
		{
			// Removes whitespace around the colon so that one fixed pattern fits. The key goes
			// into the regex unescaped, only string values match, and the capture stops at the
			// next double quote.
			json = Regex.Replace(json, "\"\\s*:\\s*\"", "\":\"");
			return RegexExtract(json, "\"" + key + "\":\"([\\S\\s]+?)\"").Trim();
		}

		// 取出字符串中的整数
		public static string ExtractInteger(string input)
		{
			// The first run of digits, for example "共12件3" gives "12".
			return RegexExtract(input, "([0-9]+)");
		}

		public static string ExtractTaoJsonp(string str)
		{
			// The greedy capture takes everything from "jsonp<digits>(" up to the last ")". The
			// result is empty when there is no match.
			Regex r = new Regex(@".*jsonp[0-9]+\((?<json>.*)\)");
			return r.Match(str).Groups["json"].Value;
		}

		//2015年9月18日18:36:13", "2015-09-18 18:36:13",
		public static string ExtractDate(string str)
		{
			// Tries the whole string first, then each piece split on '-', then each piece split on
			// '至', and returns null if none holds a date.
			string date = ExtractDateEx(str);
			if (!string.IsNullOrEmpty(date))
				return date;

			if (str.Contains('-'))
			{
				string[] dateArr = str.Split('-');
				foreach (string dateStr in dateArr)
				{
					date = ExtractDateEx(dateStr);
					if (!string.IsNullOrEmpty(date))
						return date;
				}
			}

			if (str.Contains('至'))
			{
				string[] dateArr = str.Split('至');
				foreach (string dateStr in dateArr)
				{
					date = ExtractDateEx(dateStr);
					if (!string.IsNullOrEmpty(date))
						return date;
				}
			}

			return null;
		}

		static string ExtractDateEx(string str)
		{
			DateTime date;
			// A parseable string is returned unchanged, not reformatted. Parsing follows the
			// current culture.
			if (DateTime.TryParse(str, out date))
				return str;

			//2015年9月18
			string dateStr = RegexExtract(str, "(?<date>[0-9]+年[0-9]+月[0-9]+日)");
			if (!string.IsNullOrEmpty(dateStr))
				return dateStr;

			//2015年9月
			return RegexExtract(str, "(?<date>[0-9]+年[0-9]+月)");
		}


		//2009人付款
		//19381个评论 (最近一月64个)
		public static int ExtractSold(string str)
		{
			try
			{
				// Takes the first number and scales it by 万 (10000) or 千 (1000). "1.5万人付款" gives
				// 15000, and "19381个评论 (最近一月64个)" gives 19381.
				string digStr = RegexExtract(str, "([0-9.]+)");
				if (string.IsNullOrEmpty(digStr))
					return 0;
				var soldNum = Convert.ToSingle(digStr);
				if (str.Contains("万"))
				{
					soldNum *= 10000;
				}
				else if (str.Contains("千"))
				{
					soldNum *= 1000;
				}
				return Convert.ToInt32(soldNum);
			}
			catch
			{
				return 0;
			}
		}

		//3天内发货
		//2017年02月16日前 "deliver_time": " 22小时内 发货"
		public static int ExtractDeliveryHours(string str)
		{
			try
			{
				// An absolute date gives the hours from TimeTool.NetNow until midnight of that
				// day, clamped at 0.
				if (str.Contains("年") && str.Contains("月") && str.Contains("日"))
				{
					Match m = Regex.Match(str, @"(\d{4})年(\d{1,2})月(\d{1,2})日");
					if (m.Success)
					{
						int year = Convert.ToInt32(m.Groups[1].Value);
						int month = Convert.ToInt32(m.Groups[2].Value);
						int day = Convert.ToInt32(m.Groups[3].Value);
						int hours = (int)(new DateTime(year, month, day) - TimeTool.NetNow).TotalHours;
						if (hours < 0)
							hours = 0;
						return hours;
					}
				}
				
				// Text containing "今天" counts as 24 hours.
				if(str.Contains("今天"))
				{
					return 24;
				}

				string digStr = RegexExtract(str, "([0-9.]+)");
				if (string.IsNullOrEmpty(digStr))
					return 0;
				var deliveryTime = Convert.ToSingle(digStr);
				// Days convert to hours, so "3天内发货" gives 72, while " 22小时内 发货" stays 22.
				if (str.Contains("天"))
					deliveryTime *= 24;

				return Convert.ToInt32(deliveryTime);
			}
			catch
			{
				return 0;
			}
		}

		public static string UrlEncode(string str)
		{
			StringBuilder builder = new StringBuilder();
			for (int i = 0; i < str.Length; i++)
			{
				char c = str[i];
				// Encodes one char at a time and uppercases only the chars that changed. A space
				// becomes "+", and multi-byte chars become uppercase percent escapes.
				string s = HttpUtility.UrlEncode(c.ToString());
				if (s != c.ToString())
					builder.Append(s.ToUpper());
				else builder.Append(c);
			}
			return builder.ToString();
		}

	}
}
