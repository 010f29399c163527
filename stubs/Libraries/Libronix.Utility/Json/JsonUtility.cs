// Stand-in for Libronix.Utility.Json: Newtonsoft JSON with camelCase names and nulls left out, written from its callers.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Libronix.Utility.Json
{
	public sealed class JsonInputSettings
	{
		/// <summary>
		/// True if properties that the target type lacks are ignored; otherwise they are an error.
		/// </summary>
		public bool IgnoresExtraProperties { get; set; }
	}

	public sealed class JsonOutputSettings
	{
		public bool IsIndented { get; set; }
	}

	public static class JsonUtility
	{
		public static string ToJson(object value, JsonOutputSettings settings = null) => JsonConvert.SerializeObject(value, CreateSerializerSettings(null, settings));

		public static T FromJson<T>(string json, JsonInputSettings settings = null) => JsonConvert.DeserializeObject<T>(json, CreateSerializerSettings(settings));

		public static object FromJson(string json, Type type, JsonInputSettings settings = null) => JsonConvert.DeserializeObject(json, type, CreateSerializerSettings(settings));

		public static JToken ToJToken(object value) => value == null ? null : JToken.FromObject(value, JsonSerializer.Create(CreateSerializerSettings()));

		/// <summary>
		/// Reads a null token as default(T); a token that does not fit T throws a JsonSerializationException.
		/// </summary>
		public static T FromJToken<T>(JToken token, JsonInputSettings settings = null)
		{
			try
			{
				return token == null || token.Type == JTokenType.Null ? default(T) : token.ToObject<T>(JsonSerializer.Create(CreateSerializerSettings(settings ?? new JsonInputSettings())));
			}
			catch (JsonReaderException exception)
			{
				throw new JsonSerializationException(exception.Message, exception);
			}
		}

		public static T Clone<T>(this T token)
			where T : JToken => (T) token?.DeepClone();

		private static JsonSerializerSettings CreateSerializerSettings(JsonInputSettings inputSettings = null, JsonOutputSettings outputSettings = null)
		{
			return new JsonSerializerSettings
			{
				ContractResolver = s_contractResolver,
				NullValueHandling = NullValueHandling.Ignore,
				DateParseHandling = DateParseHandling.None,
				MissingMemberHandling = inputSettings != null && !inputSettings.IgnoresExtraProperties ? MissingMemberHandling.Error : MissingMemberHandling.Ignore,
				Formatting = outputSettings != null && outputSettings.IsIndented ? Formatting.Indented : Formatting.None,
			};
		}

		private static readonly IContractResolver s_contractResolver = new CamelCasePropertyNamesContractResolver();
	}
}
