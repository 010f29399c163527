/*
 * Immutable author record: a name, stored without checking MaxNameLength, and an optional user id.
 */
namespace Lorvinix.SermonWriterApi.Client
{
	public sealed class AuthorInfo
	{
		public const int MaxNameLength = 100;

		public AuthorInfo(string name, int? userId)
		{
			Name = name;
			UserId = userId;
		}

		public string Name { get; }
		public int? UserId { get; }
	}
}
