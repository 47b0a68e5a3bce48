/*
 * Shared enums for app identity, login state, control types, touch modes and value types.
 */
namespace Logic.Common
{
	//开放平台上注册的应用, Token属于哪个应用
	public enum EApiId
	{
		Unknown = 0,
		Default = 1,
	}
	public enum ELoginState
	{
		Login_Un,
		Login_Ing,
		Login_Success,
		Login_Failure,
		Login_Invalid,
	}
	public enum ECtrlType
	{
		Input,
		Optional,
		/// <summary>
		/// Explicit values leave gaps: InputOrOptional is 3, then SingleTimeYMD jumps to 5 and
		/// later members count up from it.
		/// </summary>
		InputOrOptional = 3,
		SingleTimeYMD = 5,
		DoubleTimeYMD,
		SingleTimeYM,
		DoubletimeYM,
		ColorPalette, 
		SizeSelector,
		InputRange,
		Product2D,
		Product3D,
	}
	public enum ETouchMode
	{
		MmsOnly, ApiOnly, MmsFirst, ApiFirst
	}

	public enum EValueType
	{
		Text = 0,//文本
		Number = 1,//数字
		AbsoluteTime = 4,//绝对时间（2020-01-01 12：00：00） 
		RelativeTime = 5,//相对时间（相对今天，例：-1D，-1M，-1D+12H） 
	}
}
