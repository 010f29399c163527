/*
 * Specializes the V3 sync client for the sermon writer service. Documents that lack a sync ID are
 * created on the server one at a time, and each returned ID and version is stored back through the
 * repository. The class also batches items for submission and validates IDs by parsing them as
 * SyncId. Before a child item is handled, it fetches the item's missing parent document heading,
 * and it maps bad-request codes to sync statuses. Overridden steps that need repository queries
 * report ServerFailure unless the repository is a SermonWriterSyncClientRepository.
 */
namespace Lorvinix.SermonWriterApi.Client.Sync
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Threading.Tasks;
	using Facility.Core;
	using Libronix.Utility;
	using Libronix.Utility.Threading;
	using Lorvinix.Sync;
	using Lorvinix.Sync.Client;
	using Lorvinix.Sync.V3;

	public class SermonWriterSyncClient : SyncV3Client
	{
		/// <summary>
		/// Default batch size for GetBatchedItemsToSubmit when the caller passes no maxItems.
		/// </summary>
		private const int c_maxItems = 100;

		private readonly SermonWriterClient m_client;

		public SermonWriterSyncClient(Func<SermonWriterSyncClientRepository> openRepository, SermonWriterClient client, TimeSpan? syncUploadDelay, IUserEventManager userEventManager)
			: base(openRepository, client, syncUploadDelay, userEventManager)
		{
			// The same client is also given to the base constructor; it is kept here with its
			// concrete type so CreateDocumentAsync can be called.
			if (client == null)
				throw new ArgumentNullException(nameof(client));

			m_client = client;
		}

		protected override string ShortNameCore => ServiceInfo.ServiceName;

		protected override async Task<SyncStatus> CreateNewItemsAsync(SyncClientRepository repository, string serverId, string clientId,  IWorkState workState)
		{
			// The signature accepts any SyncClientRepository, but document creation needs the
			// sermon-specific queries, so any other repository type is reported as a server
			// failure.
			if (!(repository is SermonWriterSyncClientRepository sermonRepo))
				return SyncStatus.ServerFailure;

			// Documents are created in order, and the first non-success status ends the loop,
			// leaving the remaining documents without sync IDs.
			foreach (var documentItem in sermonRepo.GetDocumentsWithoutId())
			{
				// Cancellation is checked only between documents, so a create call already started
				// runs to completion and its ID is stored.
				if (workState.Canceled)
					return SyncStatus.Cancelled;

				// The lambda defers the server call so AcquireSyncIdForItemAsync decides when it
				// runs; the document's Guid is sent, and the returned ID is recorded against its
				// InternalId.
				SyncStatus status = await AcquireSyncIdForItemAsync(documentItem.InternalId, () => m_client.CreateDocumentAsync(serverId, clientId, documentItem.ExternalId), sermonRepo).ConfigureAwait(false);

				if (status != SyncStatus.Succeeded)
					return status;
			}

			return SyncStatus.Succeeded;
		}

		protected override IEnumerable<ReadOnlyCollection<SyncItem>> GetBatchedItemsToSubmit(SyncClientRepository repository, bool includeErrorItems, int? maxItems)
		{
			return repository.GatherItemsToSubmit(includeErrorItems).EnumerateBatches(maxItems ?? c_maxItems);
		}

		protected override bool IsValidSyncId(string syncId)
		{
			return SyncId.TryParse(syncId) != null;
		}

		protected override async Task<SyncStatus> DownloadMissingParentItemsAsync(SyncClientRepository repository, SyncItem syncItem)
		{
			SyncId parsedId = SyncId.TryParse(syncItem.RenderedSyncId);

			if (parsedId == null)
				return SyncStatus.ServerFailure;

			if (!(repository is SermonWriterSyncClientRepository sermonRepo))
				return SyncStatus.ServerFailure;

			// Nothing is fetched when the item is itself a document, when it is a deletion, or
			// when its parent document already exists locally.
			if (parsedId.Kind == SyncItemKind.Document || syncItem.IsDeleted || sermonRepo.HasDocument(parsedId.DocId))
				return SyncStatus.Succeeded;

			// Only the parent's heading item, built from the child's DocId, is fetched; on success
			// it is integrated into the repository.
			var downloadResult = await TryDownloadAsync(repository, SyncId.CreateHeadingId(parsedId.DocId).Render()).ConfigureAwait(false);
			if (downloadResult.Status == SyncStatus.Succeeded)
				repository.IntegrateItem(downloadResult.SyncItem);
			else
			{
				// When the heading cannot be fetched, the child is fetched only to choose a log
				// message: present means the server holds a child without its document, absent
				// means both are gone.
				var result = await TryDownloadAsync(repository, parsedId.Render()).ConfigureAwait(false);
				if (result.Status == SyncStatus.Succeeded)
					Log.Error(StringUtility.FormatInvariant("Document does not exist on the server, but the item does. Possible inconsistent state. SyncId: {0}", parsedId.Render()));
				else
					Log.Warn(StringUtility.FormatInvariant("Document or item does not exist on the server. We likely haven't seen a tombstone for this item. SyncId: {0}", parsedId.Render()));
			}

			// Succeeded is returned even when the parent could not be fetched, so a missing parent
			// is logged but does not fail the sync.
			return SyncStatus.Succeeded;
		}

		protected override SyncStatus HandleBadRequest(Lorvinix.Sync.V3.Responses.BadRequestResponse badRequest)
		{
			this.Log.Error(StringUtility.FormatInvariant("The client submitted a bad request. Code: {0} Message: {1}", badRequest.Code, badRequest.Message));
			var responseCode = SermonWriterResponseCodeMapper.Map(badRequest.Code);
			// Only a WrongServer code becomes ServerFailure; every other mapped code cancels the
			// sync.
			return responseCode == SermonWriterResponseCode.WrongServer ? SyncStatus.ServerFailure : SyncStatus.Cancelled;
		}

		/// <summary>
		/// Runs one create call and records the server-assigned sync ID and version against the
		/// local internal ID.
		/// </summary>
		private async Task<SyncStatus> AcquireSyncIdForItemAsync(int internalId, Func<Task<SermonWriterClient.CreateSyncItemResponse>> getSyncId, SermonWriterSyncClientRepository repository)
		{
			var response = await getSyncId().ConfigureAwait(false);

			// A null Created means the server returned an error, which the shared handler converts
			// into a status.
			if (response.Created == null)
				return await HandleResponseErrorsAsync(repository, response).ConfigureAwait(false);

			// The version is required by SetSyncIdForItem, so a created item without one cannot be
			// stored.
			if (!response.Created.Version.HasValue)
			{
				Log.Error("Recieved a malformed CreateSyncItemResponse from the server.");
				return SyncStatus.Unexpected;
			}

			// The returned ID is parsed and re-rendered, so the repository stores SyncId's
			// rendered form rather than the raw server string.
			var syncId = SyncId.TryParse(response.Created.Id);

			if (syncId == null)
				return SyncStatus.Unexpected;

			repository.SetSyncIdForItem(internalId, syncId.Render(), response.Created.Version.Value);

			return SyncStatus.Succeeded;
		}
	}
}
