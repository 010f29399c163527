/*
 * Pairs a church title with an optional group id, which may be null.
 */
namespace Lorvinix.SermonWriterApi.Client.Sync.Dtos
{
	public sealed class ChurchDto
	{
		public string Title { get; set; }

		public int? GroupId { get; set; }
	}
}
