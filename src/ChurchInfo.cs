/*
 * Immutable church record: a title, stored without checking MaxTitleLength, and an optional group
 * id.
 */
namespace Lorvinix.SermonWriterApi.Client
{
	public sealed class ChurchInfo
	{
		public const int MaxTitleLength = 500;

		public ChurchInfo(string title, int? groupId)
		{
			Title = title;
			GroupId = groupId;
		}

		public string Title { get; }
		public int? GroupId { get; }
	}
}
