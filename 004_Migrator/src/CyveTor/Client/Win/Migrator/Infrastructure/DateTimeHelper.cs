/*
 * Static date and time helpers: picking the earlier or later time, building an offset from paired
 * local and UTC times, ISO 8601 formatting and parsing, invariant-culture strings for SQL,
 * clipping a time range to one calendar day, listing days filtered by weekday, and finding week,
 * month and year start dates. Parsing first tries the exact pattern the formatter writes, then
 * falls back to a general parse. The methods share no state; only GetDateDuration calls other
 * helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveTor.Client.Win.Migrator.Infrastructure {
	public static class DateTimeHelper {
		/// <summary>
		/// FFFFFFF omits trailing zero fraction digits and K writes the offset, so the same pattern
		/// serves both formatting and exact parsing.
		/// </summary>
		const string c_IsoFormat = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFFFFFK";

		public static DateTime GetMinTime(DateTime time1, DateTime time2) {
			// On equal times time1 is returned.
			if (time1 <= time2)
				return time1;
			return time2;
		}

		public static DateTime GetMaxTime(DateTime time1, DateTime time2) {
			if (time1 >= time2)
				return time1;
			return time2;
		}

		public static DateTimeOffset CreateDateTimeOffset(DateTime localTime, DateTime utcTime) {
			// The offset is local minus UTC: local 14:00 with UTC 12:00 gives +02:00; the
			// constructor throws if that offset is not whole minutes.
			return new DateTimeOffset(localTime, localTime - utcTime);
		}

		public static string FormatIso8601(this DateTimeOffset time) {
			return time.ToString(c_IsoFormat, System.Globalization.CultureInfo.InvariantCulture);
		}

		public static string ToSqlString(this DateTime time) {
			return ((DateTime?)time).ToSqlString();
		}

		public static string ToSqlString(this DateTime? time) {
			if (time == null)
				throw new ArgumentException("Failed to convert value.");
			// Null throws; otherwise the invariant default form is used, e.g. "01/31/2024
			// 13:05:00".
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", time);
		}

		public static string ToSqlString(this DateTimeOffset time) {
			return ((DateTimeOffset?)time).ToSqlString();
		}

		public static string ToSqlString(this DateTimeOffset? time) {
			if (time == null)
				throw new ArgumentException("Failed to convert value.");
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", time);
		}

		public static DateTime ParseJsonDateTime(this string time) {
			DateTime result;
			if (DateTime.TryParseExact(time, c_IsoFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out result))
				return result;
			// Accepts other layouts the exact pattern rejects and throws FormatException if this
			// parse fails too.
			return DateTime.Parse(time, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind);
		}

		public static DateTimeOffset ParseJsonDateTimeOffset(this string time) {
			DateTimeOffset result;
			if (DateTimeOffset.TryParseExact(time, c_IsoFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out result))
				return result;
			return DateTimeOffset.Parse(time, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind);
		}

		/// <summary>
		/// Overlap of the range with the calendar day of date: day 5 Mar, range 4 Mar 22:00 to 5
		/// Mar 06:00 gives 6 hours; a range on another day gives a negative span.
		/// </summary>
		public static TimeSpan GetDateDuration(this DateTime date, DateTime startTime, DateTime endTime) {
			var dateStart = date.Date;
			var dateEnd = dateStart.AddDays(1);
			var start = DateTimeHelper.GetMaxTime(dateStart, startTime);
			var end = DateTimeHelper.GetMinTime(dateEnd, endTime);
			return end - start;
		}

		public static IEnumerable<DateTime> GetDatesBetween(DateTime start, DateTime end, DayOfWeek[] daysOfWeek) {
			// day starts at midnight but end keeps its time of day, so the end date is always
			// included. A null daysOfWeek yields every day. Dates are produced lazily, one per
			// enumeration step.
			for (var day = start.Date; day <= end; day = day.AddDays(1)) {
				if (daysOfWeek != null) {
					if (!daysOfWeek.Contains(day.DayOfWeek))
						continue;
				}
				yield return day;
			}
		}

		public static DateTime GetWeekFirstDate(this DateTime date, DayOfWeek firstDayOfWeek) {
			while (firstDayOfWeek != date.DayOfWeek) {
				// One step always reaches the target: from Sunday with Monday first it goes back 6
				// days, from Monday with Sunday first back 1.
				var offset = firstDayOfWeek > date.DayOfWeek ?
					7 - (firstDayOfWeek - date.DayOfWeek) :
					date.DayOfWeek - firstDayOfWeek;
				date = date.AddDays(-offset);
			}
			return date.Date;
		}

		public static DateTime GetMonthFirstDate(this DateTime date) {
			// Time of day is dropped and Kind becomes Unspecified.
			return new DateTime(date.Year, date.Month, 1);
		}

		public static DateTimeOffset GetMonthFirstDate(this DateTimeOffset date) {
			// Keeps the original offset, so the result is local midnight on the 1st.
			return new DateTimeOffset(date.Year, date.Month, 1, 0, 0, 0, date.Offset);
		}

		public static DateTime GetYearFirstDate(this DateTime date) {
			return new DateTime(date.Year, 1, 1);
		}
	}
}
