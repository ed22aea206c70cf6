/*
 * Unix time stamps for DateTime: milliseconds or seconds since 1970-01-01 UTC, and back.
 */
using System;
using System.Globalization;

namespace QuateVia
{
	public static class DateTimeExtensions
	{
		private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		/// <summary>
		/// Time stamps at or above this are DateTime ticks (year 1970 in ticks); below it they are
		/// Unix milliseconds, which stay far smaller for any real date.
		/// </summary>
		private static readonly long TicksThreshold = UnixEpoch.Ticks;

		public static long UnixTimeStampMilliSeconds(this DateTime date)
		{
			return (long) (date.ToUniversalTime() - UnixEpoch).TotalMilliseconds;
		}

		public static long UnixTimeStampSeconds(this DateTime date)
		{
			return (long) (date.ToUniversalTime() - UnixEpoch).TotalSeconds;
		}

		/// <summary>
		/// True for the Unix epoch, anything before it, and default(DateTime).
		/// </summary>
		public static bool IsUnixZeroOrLess(this DateTime date)
		{
			return date.ToUniversalTime() <= UnixEpoch;
		}

		/// <summary>
		/// Sortable and safe in file names: "20240131-235959-123".
		/// </summary>
		public static string NormalizedTimeStamp(this DateTime date)
		{
			return date.ToString("yyyyMMdd-HHmmss-fff", CultureInfo.InvariantCulture);
		}

		public static DateTime CreateDateTimeFromUnixTimeStampMilliSeconds(long timeStamp)
		{
			return UnixEpoch.AddMilliseconds(timeStamp);
		}

		/// <summary>
		/// Older records store DateTime ticks where newer ones store Unix milliseconds.
		/// </summary>
		public static DateTime CreateDateTimeFromUnixTimeStampMilliSecondsOrCSTimestamp(long timeStamp)
		{
			if (timeStamp >= TicksThreshold)
			{
				return new DateTime(timeStamp, DateTimeKind.Utc);
			}
			return CreateDateTimeFromUnixTimeStampMilliSeconds(timeStamp);
		}
	}
}
