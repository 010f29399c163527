// Stand-in for Facility.Core: the JSON converter of a string-valued service enum, written from its callers.
using System;
using Newtonsoft.Json;

namespace Facility.Core
{
	/// <summary>
	/// Writes a service enum as its string value and reads it back through CreateCore.
	/// </summary>
	public abstract class ServiceEnumJsonConverter<T> : JsonConverter
	{
		public override bool CanConvert(Type objectType) => objectType == typeof(T) || Nullable.GetUnderlyingType(objectType) == typeof(T);

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
				return null;
			if (reader.TokenType != JsonToken.String)
				throw new JsonSerializationException("Expected a string for " + typeof(T).Name + " at " + reader.Path);
			return CreateCore((string) reader.Value);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => writer.WriteValue(value?.ToString());

		protected abstract T CreateCore(string value);
	}
}
