/*
 * Immutable heading slide group: media and a user-edited flag, but no additional block ids.
 */
namespace Lorvinix.SermonWriterApi.Client
{
	public sealed class HeadingSlideGroupInfo
	{
		public HeadingSlideGroupInfo(MediaInfo media, bool userEdited)
		{
			Media = media;
			UserEdited = userEdited;
		}

		public MediaInfo Media { get; }
		public bool UserEdited { get; }
	}
}
