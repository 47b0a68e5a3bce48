using AppBase.Common;

namespace JsExt
{
	public static class JsCommon
	{
		private static string JsFolder = UtilFolder.Config + "/_js/";

		public static string jquery = string.Empty;

		public static string jquery_sim = string.Empty;

		public static string jquery_sim_ext = string.Empty;

		public static string jqeury_drag_n_drop = string.Empty;

		public static string jqeury_simulate_key_sequence = string.Empty;

		public static string jquery_simulate_key_combo = string.Empty;

		public static string bililiteRange = string.Empty;

		public static readonly string hack_react_modify_js = @"
function hack_react_modify(input, value)
{
	let lastValue = input.value;
	input.value = value;
	let event = new Event('input', { bubbles: true });
	// hack React15
	event.simulated = true;
	// hack React16 内部定义了descriptor拦截value，此处重置状态
	let tracker = input._valueTracker;
	if (tracker) 
	{
		tracker.setValue(lastValue);
	}
	input.dispatchEvent(event);
}";

		public static readonly string rand_num_js = @"
function custom_rand_float(min, _max)
{
	var delta = _max - min;
	var rand = Math.random();
	rand = rand * delta;
	return min + rand;
}

function custom_rand_int(min, _max)
{
	return Math.floor(custom_rand_float(min, _max));
}";
	}
}
