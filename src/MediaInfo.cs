/*
 * Immutable media record; Data keeps the caller's JObject itself, so later changes to that object
 * show here.
 */
using Newtonsoft.Json.Linq;

namespace Lorvinix.SermonWriterApi.Client
{
	public sealed class MediaInfo
	{
		public MediaInfo(string id, string kind, JObject data)
		{
			Id = id;
			Kind = kind;
			Data = data;
		}

		public string Id { get; }
		public string Kind { get; }
		public JObject Data { get; }
	}
}
