/*
 * Immutable slide group: its media, extra block ids copied into a read-only list (a null sequence
 * stays null), and a user-edited flag.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Lorvinix.SermonWriterApi.Client
{
	public sealed class SlideGroupInfo
	{
		public SlideGroupInfo(MediaInfo media, IEnumerable<string> additionalBlockIds, bool userEdited)
		{
			Media = media;
			AdditionalBlockIds = additionalBlockIds?.ToList().AsReadOnly();
			UserEdited = userEdited;
		}

		public MediaInfo Media { get; }
		public ReadOnlyCollection<string> AdditionalBlockIds { get; }
		public bool UserEdited { get; }
	}
}
