/*
 * Immutable sync item for a sermon document's heading: title, author, church, series, date, tags,
 * audience, notes, slide media, lectionary, exports, occasions, auto-publish settings and
 * language. The sync fields go to SermonWriterSyncItem, which renders the SyncId to a string for
 * SyncItem. Nested info objects are shared by reference, while the three sequences are copied into
 * read-only lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lorvinix.Sync.V3;

namespace Lorvinix.SermonWriterApi.Client
{
	public sealed class DocumentHeadingSyncItem : SermonWriterSyncItem
	{
		/// <summary>
		/// Length limits published with the type; the constructor stores strings as given and does
		/// not check them.
		/// </summary>
		public const int MaxTitleLength = 490;
		public const int MaxSeriesLength = 500;
		public const int MaxLanguageLength = 100;
		public const int MaxNotebookIdLength = 32;

		public DocumentHeadingSyncItem(SyncId id, bool isDeleted, long? version, int? epoch, DateTimeOffset modifiedDate,
			string title, int? groupId, Guid? externalId, AuthorInfo author, ChurchInfo church, string series,
			DateTime? date, DocumentTagsInfo tags, IEnumerable<string> audience, string notes, string description,
			HeadingSlideGroupInfo slideGroup, string notebookId, bool? isTemplate, LectionaryInfo lectionaryInfo,
			IEnumerable<ExportInfo> exports, IEnumerable<OccasionInfo> occasions, AutoPublishInfo autoPublish,
			string language, int uiVersion, string serializedSyncTraits)
			: base(id, isDeleted, version, epoch, modifiedDate, serializedSyncTraits)
		{
			Title = title;
			GroupId = groupId;
			ExternalId = externalId;
			Author = author;
			Church = church;
			Series = series;
			Date = date;
			Tags = tags;
			// ToList takes a snapshot, so later changes to the caller's sequence don't show here.
			// A null sequence stays null rather than becoming empty, so readers must test for
			// both; the same holds for Exports and Occasions.
			Audience = audience?.ToList().AsReadOnly();
			Notes = notes;
			Description = description;
			SlideGroup = slideGroup;
			NotebookId = notebookId;
			IsTemplate = isTemplate;
			LectionaryInfo = lectionaryInfo;
			Exports = exports?.ToList().AsReadOnly();
			Occasions = occasions?.ToList().AsReadOnly();
			AutoPublish = autoPublish;
			Language = language;
			UIVersion = uiVersion;
		}

		public string Title { get; }
		public int? GroupId { get; }
		public Guid? ExternalId { get; }
		public AuthorInfo Author { get; }
		public ChurchInfo Church { get; }
		public string Series { get; }
		public DateTime? Date { get; }
		public DocumentTagsInfo Tags { get; }
		public ReadOnlyCollection<string> Audience { get; }
		public string Notes { get; }
		public string Description { get; }
		public HeadingSlideGroupInfo SlideGroup { get; }
		public string NotebookId { get; }
		public bool? IsTemplate { get; }
		public LectionaryInfo LectionaryInfo { get; }
		public ReadOnlyCollection<ExportInfo> Exports { get; }
		public ReadOnlyCollection<OccasionInfo> Occasions { get; }
		public AutoPublishInfo AutoPublish { get; }
		public string Language { get; }
		public int UIVersion { get; }
	}
}
