/*
 * Converts DateTime values to and from JSON strings. Writing accepts only UTC values and emits a
 * second-precision UTC timestamp. Reading also accepts a millisecond form and a bare date, and
 * treats all of them as UTC.
 */
namespace Lorvinix.SermonWriterApi.Client.Sync
{
	using System;
	using System.Globalization;
	using Libronix.Utility.Json.Converters;
	using Newtonsoft.Json;

	public class IsoDateTimeUtcWithReadDateOnlyJsonConverter : JsonConverterBase<DateTime>
	{
		protected override void WriteCore(JsonWriter writer, DateTime value, JsonSerializer serializer)
		{
			// The format below appends a literal Z without converting the value, so a local or
			// unspecified value would be written with the wrong offset; such values are refused
			// instead.
			if (value.Kind != DateTimeKind.Utc)
				throw new InvalidOperationException($"{nameof(IsoDateTimeUtcWithReadDateOnlyJsonConverter)} only supports {nameof(DateTimeKind)}.{DateTimeKind.Utc} but value at path '{writer.Path}' is {nameof(DateTimeKind)}.{value.Kind}.");

			// Fractional seconds are dropped, for example 12:30:45.678 UTC is written with the
			// time part 12:30:45Z.
			writer.WriteValue(value.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'", CultureInfo.InvariantCulture));
		}

		protected override DateTime ReadCore(JsonReader reader, JsonSerializer serializer)
		{
			if (reader.TokenType != JsonToken.String)
				throw new JsonSerializationException($"Expected string for DateTime; got {reader.TokenType}");

			var str = reader.Value.ToString();
			// A date-only string yields midnight UTC, and AssumeUniversal with AdjustToUniversal
			// gives the result a Utc Kind. Text matching none of the three formats surfaces as a
			// JsonSerializationException that wraps the FormatException.
			try
			{
				// Only upload with the short form ('yyyy-MM-ddTHH:mm:ssZ')
				return DateTime.ParseExact(str, new[] { "yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'", "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'", "yyyy'-'MM'-'dd" }, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
			}
			catch (FormatException ex)
			{
				throw new JsonSerializationException("Error deserializing date.", ex);
			}
		}
	}
}
