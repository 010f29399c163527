/*
 * Immutable clipping with the same fields as Clipping, plus a nullable IsLabelBlock flag and a
 * group id. Strings are stored as given, and the constructor checks none of the four length
 * limits.
 */
namespace Lorvinix.SermonWriterApi.Client
{
	public sealed class EditableClipping
	{
		public const int MaxTextRangeLength = 1000;
		public const int MaxPositionLength = 1000;
		public const int MaxTitleLength = 500;
		public const int MaxGroupIdLength = 100;

		public EditableClipping(ResourceInfo resource, string textRange, string position, string title, bool? isLabelBlock, string groupId)
		{
			Resource = resource;
			TextRange = textRange;
			Position = position;
			Title = title;
			IsLabelBlock = isLabelBlock;
			GroupId = groupId;
		}

		public ResourceInfo Resource { get; }
		public string TextRange { get; }
		public string Position { get; }
		public string Title { get; }
		public bool? IsLabelBlock { get; }
		public string GroupId { get; }
	}
}
