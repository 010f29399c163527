/*
 * Adapts the string-keyed sync repository contract to SyncId values. Each sealed string override
 * parses its IDs with SyncId.Parse and forwards them to a SyncId-typed abstract overload.
 * Download-error IDs go the other way and are rendered back to strings. Derived classes implement
 * only the typed overloads plus two document queries used by the sync client.
 */
namespace Lorvinix.SermonWriterApi.Client.Sync
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using Libronix.Utility;
	using Lorvinix.Sync;
	using Lorvinix.Sync.V3;

	public abstract class SermonWriterSyncClientRepository : SyncClientRepository
	{
		#region Sync Ids
		protected abstract void StoreUploadCore(string uploadId, IEnumerable<SyncId> syncIds, DateTimeOffset time);
		protected abstract void SetSyncIdForItemCore(long internalId, SyncId syncId, long version);
		protected abstract ReadOnlyCollection<SyncItem> GetRequestedItemsCore(IEnumerable<SyncId> syncIds);
		protected abstract void SetItemsAsSubmitErrorCore(IEnumerable<SyncId> syncIds, string uploadId);
		protected abstract SyncItemState SetItemAsSyncedCore(SyncId parsedId, long version, int epoch, string uploadId);
		protected abstract bool HasDocumentCore(string docId);
		protected abstract ReadOnlyCollection<CreateDocumentRequestItem> GetDocumentsWithoutIdCore();
		protected abstract ReadOnlyCollection<SyncId> GetDownloadErrorItemSyncIdsCore();

		/// <summary>
		/// Lets the sync client skip downloading a parent heading whose document is already stored
		/// locally.
		/// </summary>
		public bool HasDocument(string docId) => HasDocumentCore(docId);
		/// <summary>
		/// Supplies CreateNewItemsAsync with the documents it must create on the server.
		/// </summary>
		public ReadOnlyCollection<CreateDocumentRequestItem> GetDocumentsWithoutId() => GetDocumentsWithoutIdCore();

		protected sealed override SyncItemState SetItemAsSyncedCore(string syncId, long version, int epoch, string uploadId)
		{
			var parsedId = SyncId.Parse(syncId);
			return SetItemAsSyncedCore(parsedId, version, epoch, uploadId);
		}

		protected sealed override void SetItemsAsSubmitErrorCore(IEnumerable<string> syncIds, string uploadId)
		{
			// Select is lazy, so each ID is parsed only when the derived implementation enumerates
			// the sequence, not at this call.
			SetItemsAsSubmitErrorCore(syncIds.Select(SyncId.Parse), uploadId);
		}

		protected sealed override ReadOnlyCollection<SyncItem> GetRequestedItemsCore(IEnumerable<string> syncIds)
		{
			// As with the other overloads, parsing is deferred until the typed implementation
			// enumerates the IDs.
			return GetRequestedItemsCore(syncIds.Select(SyncId.Parse));
		}

		protected sealed override void SetSyncIdForItemCore(long internalId, string syncId, long version)
		{
			// The internal ID stays a long here, although CreateNewItemsAsync supplies the int
			// from CreateDocumentRequestItem.
			SetSyncIdForItemCore(internalId, SyncId.Parse(syncId), version);
		}

		protected sealed override void StoreUploadCore(string uploadId, IEnumerable<string> syncIds, DateTimeOffset time)
		{
			// The uploaded IDs are parsed lazily, on enumeration by the typed implementation.
			StoreUploadCore(uploadId, syncIds.Select(SyncId.Parse), time);
		}

		protected sealed override ReadOnlyCollection<string> GetDownloadErrorItemIdsCore()
		{
			// Converts each typed ID back to its rendered string, mirroring the parsing done by
			// the other overrides.
			return GetDownloadErrorItemSyncIdsCore().Select(x => x.Render()).ToReadOnlyCollection();
		}
		#endregion
	}
}
