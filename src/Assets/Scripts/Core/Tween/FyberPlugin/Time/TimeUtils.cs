/*
 * Converts between DateTime values and Unix-epoch counts in milliseconds or seconds, and reads the
 * current UTC time the same ways. The "adjusted server time" methods subtract the GameClient
 * singleton's offset from such a count, or nothing when no instance exists. ParseTime turns a
 * whole number of seconds into display text in one of several layouts, some localized through
 * Locales.
 */
using System;
using UnityEngine;

public static class TimeUtils
{
	public enum DisplayType
	{
		Seconds,
		MinutesSeconds,
		MinutesSecondsNoZeros,
		HoursMinutesSeconds,
		DaysHoursMinutesSeconds,
		Days,
		DaysNoZeros,
		HoursMinutesSecondsSpecial,
		OneDataLocalized,
		WithZerosLettersAndDoublePoints,
		IgnoreZeros
	}

	public static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	public static long GetUnixTimestampMilliseconds(DateTime dateTime)
	{
		// Subtraction ignores DateTimeKind, so a non-UTC value is counted from the epoch as if it
		// were UTC. Convert.ToInt64 rounds to the nearest millisecond.
		return (System.Convert.ToInt64((dateTime - UnixEpoch).TotalMilliseconds));
	}

	public static DateTime DateTimeFromUnixTimestampMilliseconds(long milliseconds)
	{
		return UnixEpoch.AddMilliseconds(milliseconds);
	}

	public static double GetUnixTimestampSeconds(DateTime dateTime)
	{
		// Rounds to whole seconds but returns double: 1.6 s gives 2, while GetStraightOuttaComptom
		// truncates the same instant to 1.
		return (System.Convert.ToInt64((dateTime - UnixEpoch).TotalSeconds));
	}

	public static long TotalSeconds(this DateTime dateTime)
	{
		return (long)GetUnixTimestampSeconds(dateTime);
	}
	public static long GetStraightOuttaComptom(DateTime dateTime)
	{
		// Integer division truncates toward zero: 1600 ms gives 1 s.
		return (GetUnixTimestampMilliseconds(dateTime) / 1000);
	}

	public static DateTime DateTimeFromUnixTimestampSeconds(double seconds)
	{
		return UnixEpoch.AddSeconds(seconds);
	}

	public static double CurrentSeconds()
	{
		return (DateTime.UtcNow - UnixEpoch).TotalSeconds;
	}

	public static long CurrentTimeMillis()
	{
		return (long)(DateTime.UtcNow - UnixEpoch).TotalMilliseconds;
	}

	public static double CurrentAdjustedServerTimeSeconds()
	{
		return AdjustedServerTimeSeconds(CurrentSeconds());
	}

	public static long CurrentAdjustedServerTimeMillis()
	{
		return tAdjustedServerTimeMillis(CurrentTimeMillis());
	}

	public static double AdjustedServerTimeSeconds(double serverTime)
	{
		// Uses TimeOffsetSeconds, whereas the millisecond variant below subtracts TimeOffset.
		return serverTime - ((TaldaRio.PersistentSingleton<TaldaRio.GameClient, TaldaRio.ShowInHierarchyNoSpawn>.Instance != null) ? TaldaRio.PersistentSingleton<TaldaRio.GameClient, TaldaRio.ShowInHierarchyNoSpawn>.Instance.TimeOffsetSeconds : 0);
	}

	public static long tAdjustedServerTimeMillis(long serverTime)
	{
		return serverTime - ((TaldaRio.PersistentSingleton<TaldaRio.GameClient, TaldaRio.ShowInHierarchyNoSpawn>.Instance != null) ? TaldaRio.PersistentSingleton<TaldaRio.GameClient, TaldaRio.ShowInHierarchyNoSpawn>.Instance.TimeOffset : 0);
	}

	public static string ParseTime(long time, DisplayType dislpayTipe)
    {
    	string ret = string.Empty;

		// time is in seconds. A TimeSpan tick is 100 ns, so one second is 10,000,000 ticks. For
		// example, 90061 gives 1 day, 1 h, 1 m and 1 s.
		TimeSpan timeSpan = new TimeSpan(time*10000000);
			
		switch(dislpayTipe)
		{		
			case DisplayType.Seconds:
				// Folds minutes into seconds but drops hours and days: 3725 s gives "125".
				ret = string.Format("{0,2:D2}", timeSpan.Seconds+timeSpan.Minutes*60);
			break;

			case DisplayType.MinutesSeconds:
				ret = string.Format("{0,2:D2}:{1,2:D2}", timeSpan.Minutes, timeSpan.Seconds);
			break;

			case DisplayType.MinutesSecondsNoZeros:
				// D1 drops the leading zero, and width 2 pads with a space: 65 s gives " 1:05".
				ret = string.Format("{0,2:D1}:{1,2:D2}", timeSpan.Minutes, timeSpan.Seconds);
			break;

			case DisplayType.HoursMinutesSeconds:
				ret = string.Format("{0,2:D2}:{1,2:D2}:{2,2:D2}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
			break;

			case DisplayType.DaysHoursMinutesSeconds:
				ret = string.Format("{0,2:D2}:{1,2:D2}:{2,2:D2}:{3,2:D2}", timeSpan.Days, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
			break;

			case DisplayType.Days:
				ret = string.Format("{0,2:D2}", timeSpan.Days);
			break;
			
			case DisplayType.DaysNoZeros:
				ret = string.Format("{0,2:D1}", timeSpan.Days);
			break;

			case DisplayType.HoursMinutesSecondsSpecial:

				// Days are folded into hours, so 90061 s gives "25:01:01". Under one hour, only
				// "MM:SS" is shown.
				if(timeSpan.Hours > 0 || timeSpan.Days > 0)
				{
					ret = string.Format("{0,2:D2}:{1,2:D2}:{2,2:D2}", timeSpan.Hours + 24*timeSpan.Days, timeSpan.Minutes, timeSpan.Seconds);
				}
				else
				{
					ret = string.Format("{0,2:D2}:{1,2:D2}", timeSpan.Minutes, timeSpan.Seconds);
				}
				break;

			case DisplayType.OneDataLocalized:
			{
				// Shows only the largest non-zero unit, followed by its localized word: 3700 s
				// gives " 1" and the "Time.Hours" text.
				if(timeSpan.Days > 0)
				{
					ret = string.Format("{0,2:D0} {1}", timeSpan.Days, TaldaRio.Locales.Instance.Get("Time.Days"));
				}
				else if (timeSpan.Hours > 0)
				{
					ret = string.Format("{0,2:D0} {1}", timeSpan.Hours, TaldaRio.Locales.Instance.Get("Time.Hours"));
				}
				else if(timeSpan.Minutes > 0)
				{
					ret = string.Format("{0,2:D0} {1}", timeSpan.Minutes, TaldaRio.Locales.Instance.Get("Time.Minutes"));
				}
				else
				{
					ret = string.Format("{0,2:D0} {1}", timeSpan.Seconds, TaldaRio.Locales.Instance.Get("Time.Seconds"));
				}
				break;
			}

			case DisplayType.WithZerosLettersAndDoublePoints:
			{
				ret = string.Format("{0,2:D2} D : {1,2:D2} H : {2,2:D2} M : {3,2:D2} S", timeSpan.Days, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
				break;
			}
		
			// Reached by IgnoreZeros and any other value. Leading zero units are dropped but inner
			// ones kept: 3605 s gives " 1 h,  0 m,  5 s".
			default:
				if(timeSpan.Days > 0)
				{
					ret = string.Format("{0,2:D0} D, {1,2:D0} h, {2,2:D0} m, {3,2:D0} s", timeSpan.Days, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
				}
				else if (timeSpan.Hours > 0)
				{
					ret = string.Format("{0,2:D0} h, {1,2:D0} m, {2,2:D0} s", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
				}
				else if(timeSpan.Minutes > 0)
				{
					ret = string.Format("{0,2:D0} m, {1,2:D0} s", timeSpan.Minutes, timeSpan.Seconds);
				}
				else
				{
					ret = string.Format("{0,2:D0} s", timeSpan.Seconds);
				}
			break;
		}

		return ret;
    }
}
