/*
 * Holds a read-only list of content type strings, which Json.NET binds from the JSON field named
 * acceptableTypes.
 */
namespace Lorvinix.SermonWriterApi.Client.Sync.Dtos
{
	using System.Collections.ObjectModel;
	using Libronix.Utility;
	using Newtonsoft.Json;

	public sealed class AcceptableContentTypesDto
	{
		[JsonProperty("acceptableTypes")]
		public ReadOnlyCollection<string> AcceptableContentTypes { get; set; }
	}
}
