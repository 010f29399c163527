/*
 * Immutable resource record: id, version, title and abbreviated title. Three of these have
 * published limits but Version has none, and the constructor checks none of them.
 */
namespace Lorvinix.SermonWriterApi.Client
{
	public sealed class ResourceInfo
	{
		public const int MaxResourceIdLength = 100;
		public const int MaxTitleLength = 500;
		public const int MaxAbbreviatedTitleLength = 100;

		public ResourceInfo(string id, string version, string title, string abbreviatedTitle)
		{
			Id = id;
			Version = version;
			Title = title;
			AbbreviatedTitle = abbreviatedTitle;
		}

		public string Id { get; }
		public string Version { get; }
		public string Title { get; }
		public string AbbreviatedTitle { get; }
	}
}
