/*
 * Extension helpers that convert between DateTime values, formatted strings and numeric stamps
 * counted from BEGIN_TIME_CNA, plus a "net" clock offset. A stamp is the difference from that base
 * in ticks, milliseconds, seconds or minutes, and the reverse conversions add a span back onto the
 * base. The day floor and ceiling helpers round through DateTime. The Net* properties subtract
 * TimeSpan_Local_Net from local time, so setting that field shifts every Net* value.
 */
using System;
namespace Base
{
    public static class TimeTool
    {
        public static DateTime ToDayFloor(this DateTime time)
        {
            return new DateTime(time.Year, time.Month, time.Day);
        }
        /// <summary>
        /// The ceiling is 23:59:59 with no milliseconds, so times in the last second of the day
        /// fall after it.
        /// </summary>
        public static DateTime ToDayCeiling(this DateTime time)
        {
            return new DateTime(time.Year, time.Month, time.Day, 23, 59, 59);
        }
        public static string ToString_S(this DateTime time)
        {
            return time.ToString("yyyy-MM-dd HH:mm:ss");
        }
        public static string ToString_MS(this DateTime time)
        {
            return time.ToString("yyyy-MM-dd HH:mm:ss.fff");
        }

        public static long ToTimeStamp_Tick(this DateTime time)
        {
            // Plain DateTime subtraction ignores Kind, so the result is the wall-clock time minus
            // 1970-01-01 08:00. For example, 1970-01-02 08:00 gives 86400 seconds.
            var stamp = time - BEGIN_TIME_CNA;
            return stamp.Ticks;
        }
        public static long ToTimeStamp_MS(this DateTime time)
        {
            var stamp = time - BEGIN_TIME_CNA;
            // The casts truncate toward zero, dropping partial units.
            return (long)stamp.TotalMilliseconds;
        }
        public static long ToTimeStamp_S(this DateTime time)
        {
            var stamp = time - BEGIN_TIME_CNA;
            return (long)stamp.TotalSeconds;
        }
        public static long ToTimeStamp_M(this DateTime time)
        {
            var stamp = time - BEGIN_TIME_CNA;
            return (long)stamp.TotalMinutes;
        }

        public static DateTime ToTime_S(this long stamp)
        {
            return ToTime_MS(stamp * 1000);
        }

        public static DateTime ToTime_MS(this long stamp)
        {
            var time = TimeSpan.FromMilliseconds((double)stamp);
            return BEGIN_TIME_CNA + time;
        }
        public static DateTime ToTimeFloor_S(this long stamp)
        {
            return ToDayFloor(ToTime_S(stamp));
        }
        public static DateTime ToTimeCeiling_S(this long stamp)
        {
            return ToDayCeiling(ToTime_S(stamp));
        }
        /// <summary>
        /// For example, 90000 is 1970-01-02 09:00, which floors to midnight and gives 57600;
        /// ToStampCeling_S(90000) gives 143999.
        /// </summary>
        public static long ToStampFloor_S(this long stamp)
        {
            return ToTimeStamp_S(ToTimeFloor_S(stamp));
        }
        public static long ToStampCeling_S(this long stamp)
        {
            return ToTimeStamp_S(ToTimeCeiling_S(stamp));
        }
        /// <summary>
        /// A stamp of zero is treated as unset and returns an empty string.
        /// </summary>
        public static string ToTimeStr_S(this long stamp)
        {
            if (stamp == 0) return string.Empty;
            return ToTime_S(stamp).ToString_S();
        }
        public static string ToTimeStr_MS(this long stamp)
        {
            if (stamp == 0) return string.Empty;
            // The output uses the seconds format, so milliseconds are dropped.
            return ToTime_MS(stamp).ToString_S();
        }
        public static long CurrentTimeStamp_Tick => DateTime.Now.ToTimeStamp_Tick();
        public static long CurrentTimeStamp_MS => DateTime.Now.ToTimeStamp_MS();
        public static long CurrentTimeStamp_S => DateTime.Now.ToTimeStamp_S();
        public static long CurrentTimeStamp_M => DateTime.Now.ToTimeStamp_M();

        public static DateTime NetNow => NetTimeStamp_MS.ToTime_MS();

        /// <summary>
        /// Local clock minus network clock. It is zero by default, which makes every Net* value
        /// equal local time.
        /// </summary>
        public static TimeSpan TimeSpan_Local_Net;
        public static long NetTimeStamp_Tick
        {
            get
            {
                DateTime netTime = DateTime.Now - TimeSpan_Local_Net;
                return netTime.ToTimeStamp_Tick();
            }
        }
        public static long NetTimeStamp_MS
        {
            get
            {
                DateTime netTime = DateTime.Now - TimeSpan_Local_Net;
                return netTime.ToTimeStamp_MS();
            }
        }
        /// <summary>
        /// Integer division drops the leftover milliseconds.
        /// </summary>
        public static long NetTimeStamp_S => NetTimeStamp_MS / 1000;

        public static readonly long OneDaySeconds = 60 * 60 * 24;
        public static readonly long OneMinMillSecondsU = 60 * 1000;
        public static readonly int OneMinMillSeconds = 60 * 1000;

        public static DateTime BEGIN_TIME_CNA = new DateTime(1970, 1, 1, 8, 0, 0);
    }
}
