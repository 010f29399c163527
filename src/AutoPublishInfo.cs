/*
 * Immutable auto-publish settings: a date, a required author id, an author name (not checked
 * against MaxNameLength) and an Active flag.
 */
using System;

namespace Lorvinix.SermonWriterApi.Client
{
	public sealed class AutoPublishInfo
	{
		public const int MaxNameLength = 100;

		public AutoPublishInfo(DateTime date, int authorId, string authorName, bool active)
		{
			Date = date;
			AuthorId = authorId;
			AuthorName = authorName;
			Active = active;
		}

		public DateTime Date { get; }
		public int AuthorId { get; }
		public string AuthorName { get; }
		public bool Active { get; }
	}
}
