/*
 * Pairs an author name with an optional numeric user id, which may be null.
 */
namespace Lorvinix.SermonWriterApi.Client.Sync.Dtos
{
	public sealed class AuthorDto
	{
		public string Name { get; set; }

		public int? UserId { get; set; }
	}
}
