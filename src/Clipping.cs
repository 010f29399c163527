/*
 * Immutable clipping reference: the resource it comes from, plus text range, position and title
 * strings. The three length limits are published here, but the constructor does not check them.
 */
namespace Lorvinix.SermonWriterApi.Client
{
	public sealed class Clipping
	{
		public const int MaxTextRangeLength = 1000;
		public const int MaxPositionLength = 1000;
		public const int MaxTitleLength = 500;

		public Clipping(ResourceInfo resource, string textRange, string position, string title)
		{
			Resource = resource;
			TextRange = textRange;
			Position = position;
			Title = title;
		}

		public ResourceInfo Resource { get; }
		public string TextRange { get; }
		public string Position { get; }
		public string Title { get; }
	}
}
