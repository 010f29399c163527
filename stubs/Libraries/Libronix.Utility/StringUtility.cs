// Stand-in for Libronix.Utility: string, GUID and date helpers, written from their callers.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Libronix.Utility
{
	public static class StringUtility
	{
		public static string FormatInvariant(string format, params object[] args) => string.Format(CultureInfo.InvariantCulture, format, args);

		public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

		public static bool IsNullOrWhiteSpace(this string value) => string.IsNullOrWhiteSpace(value);

		public static string Join(this IEnumerable<string> values, string separator) => string.Join(separator, values);

		public static bool StartsWithOrdinal(this string value, string prefix) => value.StartsWith(prefix, StringComparison.Ordinal);
	}

	public static class GuidUtility
	{
		public static string ToLowerNoDashString(this Guid guid) => guid.ToString("N", CultureInfo.InvariantCulture);

		public static Guid FromLowerNoDashString(string value) => TryFromLowerNoDashString(value) ?? throw new FormatException("Not a lower, no-dash GUID: " + value);

		public static Guid? TryFromLowerNoDashString(string value)
		{
			return value != null && value.Length == 32 && value == value.ToLowerInvariant() && Guid.TryParseExact(value, "N", out var guid) ? guid : default(Guid?);
		}
	}

	public static class DateTimeUtility
	{
		/// <summary>
		/// Renders the date and time in ISO 8601 form, in UTC when its kind is UTC.
		/// </summary>
		public static string ToIso8601(this DateTime value) =>
			value.ToString(value.Kind == DateTimeKind.Utc ? "yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'" : "yyyy'-'MM'-'dd'T'HH':'mm':'ss", CultureInfo.InvariantCulture);
	}
}
