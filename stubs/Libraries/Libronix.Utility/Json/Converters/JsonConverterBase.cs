// Stand-in for Libronix.Utility.Json.Converters: typed converter base and the date-only converter, written from their callers.
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Libronix.Utility.Json.Converters
{
	/// <summary>
	/// A converter for T (and T?); null is read and written by the base.
	/// </summary>
	public abstract class JsonConverterBase<T> : JsonConverter
	{
		public override bool CanConvert(Type objectType) => objectType == typeof(T) || Nullable.GetUnderlyingType(objectType) == typeof(T);

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
			reader.TokenType == JsonToken.Null ? null : ReadCore(reader, serializer);

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			if (value == null)
				writer.WriteNull();
			else
				WriteCore(writer, (T) value, serializer);
		}

		protected abstract T ReadCore(JsonReader reader, JsonSerializer serializer);

		protected abstract void WriteCore(JsonWriter writer, T value, JsonSerializer serializer);
	}

	/// <summary>
	/// Writes and reads a date as yyyy-MM-dd.
	/// </summary>
	public sealed class IsoDateOnlyJsonConverter : JsonConverterBase<DateTime>
	{
		protected override DateTime ReadCore(JsonReader reader, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Date)
				return ((DateTime) reader.Value).Date;
			if (reader.TokenType != JsonToken.String || !DateTime.TryParseExact((string) reader.Value, c_format, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
				throw new JsonSerializationException(StringUtility.FormatInvariant("Expected a date of the form yyyy-MM-dd at '{0}'.", reader.Path));
			return date;
		}

		protected override void WriteCore(JsonWriter writer, DateTime value, JsonSerializer serializer) => writer.WriteValue(value.ToString(c_format, CultureInfo.InvariantCulture));

		private const string c_format = "yyyy'-'MM'-'dd";
	}
}
