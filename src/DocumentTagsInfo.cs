/*
 * Holds reference and topic tags, each copied into a read-only list at construction; a null
 * sequence stays null rather than becoming empty.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Lorvinix.SermonWriterApi.Client
{
	public sealed class DocumentTagsInfo
	{
		public DocumentTagsInfo(IEnumerable<string> referenceTags, IEnumerable<string> topicTags)
		{
			ReferenceTags = referenceTags?.ToList().AsReadOnly();
			TopicTags = topicTags?.ToList().AsReadOnly();
		}

		public ReadOnlyCollection<string> ReferenceTags { get; }
		public ReadOnlyCollection<string> TopicTags { get; }
	}
}
