/*
 * Groups four versions of one item under a string id. The JSON fields orig, con, sub and rec map
 * to the original, conflicting, submitted and recommended versions.
 */
namespace Lorvinix.SermonWriterApi.Client.Sync.Dtos
{
	using Newtonsoft.Json;

	public sealed class ConflictingItemDto
	{
		public string Id { get; set; }

		[JsonProperty("orig")] 
		public SyncItemDto Original { get; set; }

		[JsonProperty("con")] 
		public SyncItemDto Conflict { get; set; }
		
		[JsonProperty("sub")]
		public SyncItemDto Submitted { get; set; }

		[JsonProperty("rec")]
		public SyncItemDto Recommended { get; set; }
	}
}
