// The example's local sermon store: an in-memory SermonWriterSyncClientRepository, as a caller of the library would write one.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Libronix.Utility;
using Libronix.Utility.Json;
using Libronix.Utility.Threading;
using Lorvinix.SermonWriterApi.Client.Dtos;
using Lorvinix.SermonWriterApi.Client.Sync.Dtos;
using Lorvinix.Sync;
using Lorvinix.Sync.V3;

namespace Lorvinix.SermonWriterApi.Client.Sync
{
	/// <summary>
	/// Keeps a sermon sync store in memory and fills the repository hooks that a sync client calls.
	/// New sermons wait in a queue until the server assigns their document ids;
	/// SetSyncIdForItemCore then turns each into a heading item and block items. All items sit in
	/// one dictionary keyed by rendered sync id, each with dirty and submit-error flags. Dirty
	/// items are gathered for upload, StoreUploadCore clears the flag, and SetItemAsSyncedCore
	/// records the server version. Downloaded items replace only entries that are not dirty, and
	/// local edits are made by round-tripping an item through its DTO.
	/// </summary>
	public sealed class InMemorySermonRepository : SermonWriterSyncClientRepository
	{
		public InMemorySermonRepository(string clientId) => m_clientId = clientId;

		/// <summary>
		/// Adds a new local sermon; it waits for its sync id until the next sync creates its document.
		/// </summary>
		public int CreateSermon(string title, params string[] blockTexts)
		{
			// The counter is incremented before use, so the first sermon gets internal id 1; the
			// new Guid becomes its external id.
			m_newSermons.Add((++m_lastInternalId, Guid.NewGuid(), title, blockTexts));
			return m_lastInternalId;
		}

		public void EditBlock(string docId, int index, string text)
		{
			// Index is zero-based over this document's blocks in rank order, and ElementAt throws
			// if it runs past them. Blocks exist only after a sync has assigned the document id.
			var entry = m_items.Values.Where(x => x.Item is BlockSyncItem && SyncId.Parse(x.Item.RenderedSyncId).DocId == docId).OrderBy(x => ((BlockSyncItem) x.Item).Rank).ElementAt(index);
			entry.Item = Edit(entry.Item, dto => dto.Block.Content = ToContent(text));
			// Setting the dirty flag makes GatherItemsToSubmitCore include the edited block in the
			// next upload.
			entry.IsDirty = true;
		}

		/// <summary>
		/// The sermons that have a heading here, each with its block texts in rank order.
		/// </summary>
		public IReadOnlyList<(string DocId, string Title, IReadOnlyList<string> Blocks)> GetSermons()
		{
			// Deleted items are dropped here, so deleted headings and blocks never appear in the
			// result.
			var items = m_items.Values.Select(x => x.Item).Where(x => !x.IsDeleted).ToList();
			return items.OfType<DocumentHeadingSyncItem>().Select(heading =>
			{
				var docId = SyncId.Parse(heading.RenderedSyncId).DocId;
				// Block content is a JSON array of content items whose texts are joined with no
				// separator, so [{Text:"a"},{Text:"b"}] gives "ab".
				var blocks = items.OfType<BlockSyncItem>().Where(x => SyncId.Parse(x.RenderedSyncId).DocId == docId).OrderBy(x => x.Rank)
					.Select(x => JsonUtility.FromJson<List<SermonBlockContentItemDto>>(x.Content).Select(y => y.Text).Join("")).ToList();
				return (docId, heading.Title, (IReadOnlyList<string>) blocks);
			}).ToList();
		}

		protected override string GetClientIdCore() => m_clientId;

		protected override string GetMilestoneCore() => m_milestone;

		protected override void SetMilestoneCore(string milestone) => m_milestone = milestone;

		/// <summary>
		/// Each queued sermon is offered with its internal id and external Guid so the server can
		/// create a document for it.
		/// </summary>
		protected override ReadOnlyCollection<CreateDocumentRequestItem> GetDocumentsWithoutIdCore() =>
			m_newSermons.Select(x => new CreateDocumentRequestItem(x.InternalId, x.ExternalId)).ToReadOnlyCollection();

		protected override void SetSyncIdForItemCore(long internalId, SyncId syncId, long version)
		{
			// Single throws if no queued sermon has this internal id.
			var sermon = m_newSermons.Single(x => x.InternalId == internalId);
			m_newSermons.Remove(sermon);
			var now = DateTimeOffset.UtcNow;
			// The heading takes the server's version, but the blocks below have none. All are
			// stored dirty, so the next upload sends them.
			Add(new DocumentHeadingSyncItem(syncId, false, version, null, now, sermon.Title, null, sermon.ExternalId, null, null, null, null, null, null, null, null,
				null, null, null, null, null, null, null, null, 1, null), true);
			for (var rank = 0; rank < sermon.Blocks.Length; rank++)
			{
				// Block ids sit under the document's id, and rank is the position in the array, so
				// the first text gets rank 0.
				Add(new BlockSyncItem(SyncId.Parse(syncId.DocId + "/blocks/" + SermonBlockUtility.GenerateId()), false, null, null, now, BlockKindMapper.Map(BlockKind.Text),
					false, false, false, 0, ToContent(sermon.Blocks[rank]), null, null, null, null, null, rank, null, 1, null), true);
			}
		}

		/// <summary>
		/// A document counts as present when its heading item is stored.
		/// </summary>
		protected override bool HasDocumentCore(string docId) => m_items.ContainsKey(SyncId.CreateHeadingId(docId).Render());

		/// <summary>
		/// Unless includeErrorItems is set, items that failed their last submit are held back.
		/// </summary>
		protected override IEnumerable<SyncItem> GatherItemsToSubmitCore(bool includeErrorItems) =>
			m_items.Values.Where(x => x.IsDirty && (includeErrorItems || !x.HasSubmitError)).Select(x => x.Item).ToList();

		protected override void StoreUploadCore(string uploadId, IEnumerable<SyncId> syncIds, DateTimeOffset time)
		{
			// The dictionary indexer throws if an id is not stored.
			foreach (var syncId in syncIds)
				m_items[syncId.Render()].IsDirty = false;
		}

		protected override SyncItemState SetItemAsSyncedCore(SyncId parsedId, long version, int epoch, string uploadId)
		{
			if (!m_items.TryGetValue(parsedId.Render(), out var entry))
				return SyncItemState.Missing;
			entry.Item = Edit(entry.Item, dto => (dto.Version, dto.Epoch) = (version, epoch));
			entry.HasSubmitError = false;
			// A dirty entry here was edited after StoreUploadCore cleared its flag, so it still
			// needs another upload.
			return entry.IsDirty ? SyncItemState.ModifiedSinceUpload : SyncItemState.Synced;
		}

		protected override void SetItemsAsSubmitErrorCore(IEnumerable<SyncId> syncIds, string uploadId)
		{
			// Ids that are not stored are skipped.
			foreach (var entry in syncIds.Select(x => m_items.GetValueOrDefault(x.Render())).WhereNotNull())
				(entry.IsDirty, entry.HasSubmitError) = (true, true);
		}

		protected override void IntegrateItemCore(SyncItem item)
		{
			// An invalid item is only recorded as a download error, and any stored entry stays as
			// it was.
			if (item is InvalidSyncItem)
				m_downloadErrors.Add(item.RenderedSyncId);
			else if (!m_items.TryGetValue(item.RenderedSyncId, out var entry) || !entry.IsDirty)
			{
				m_downloadErrors.Remove(item.RenderedSyncId);
				Add(item, false);
			}
		}

		/// <summary>
		/// Ids with no stored entry are left out of the result.
		/// </summary>
		protected override ReadOnlyCollection<SyncItem> GetRequestedItemsCore(IEnumerable<SyncId> syncIds) =>
			syncIds.Select(x => m_items.GetValueOrDefault(x.Render())?.Item).WhereNotNull().ToReadOnlyCollection();

		protected override ReadOnlyCollection<SyncId> GetDownloadErrorItemSyncIdsCore() => m_downloadErrors.Select(SyncId.Parse).ToReadOnlyCollection();

		/// <summary>
		/// A new Entry replaces any old one, which also clears its submit-error flag.
		/// </summary>
		private void Add(SyncItem item, bool isDirty) => m_items[item.RenderedSyncId] = new Entry { Item = item, IsDirty = isDirty };

		// Changes an item through its DTO, as the server's current API version renders it.
		private static SyncItem Edit(SyncItem item, Action<SyncItemDto> edit)
		{
			var dto = item.MapForDownload(SyncContentType.Current.ApiVersion);
			edit(dto);
			return dto.MapForDownload(SyncContentType.Current.ApiVersion);
		}

		private static string ToContent(string text) => JsonUtility.ToJson(new[] { new SermonBlockContentItemDto { Text = text } });

		private sealed class Entry
		{
			public SyncItem Item { get; set; }
			public bool IsDirty { get; set; }
			public bool HasSubmitError { get; set; }
		}

		private readonly string m_clientId;
		/// <summary>
		/// Sermons created locally that have no document id yet.
		/// </summary>
		private readonly List<(int InternalId, Guid ExternalId, string Title, string[] Blocks)> m_newSermons = new List<(int, Guid, string, string[])>();
		private readonly Dictionary<string, Entry> m_items = new Dictionary<string, Entry>();
		private readonly HashSet<string> m_downloadErrors = new HashSet<string>();
		/// <summary>
		/// Stays null until the sync client first sets a milestone.
		/// </summary>
		private string m_milestone;
		private int m_lastInternalId;
	}

	/// <summary>
	/// A work state that its owner cancels by setting Canceled.
	/// </summary>
	public sealed class WorkState : IWorkState
	{
		public bool Canceled { get; set; }
	}
}
