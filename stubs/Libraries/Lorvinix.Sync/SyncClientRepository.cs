// Stand-in for Lorvinix.Sync: the local store that a sync client syncs, written from its callers. The concrete store is the library's caller's.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Lorvinix.Sync.V3;

namespace Lorvinix.Sync
{
	public enum SyncStatus
	{
		Succeeded,
		Cancelled,
		ServerFailure,
		Unexpected,
	}

	/// <summary>
	/// What became of a local item that the server says is synced.
	/// </summary>
	public enum SyncItemState
	{
		Synced,
		ModifiedSinceUpload,
		Missing,
	}

	public abstract class SyncClientRepository
	{
		public string GetClientId() => GetClientIdCore();

		public string GetMilestone() => GetMilestoneCore();

		public void SetMilestone(string milestone) => SetMilestoneCore(milestone);

		public IEnumerable<SyncItem> GatherItemsToSubmit(bool includeErrorItems) => GatherItemsToSubmitCore(includeErrorItems);

		public void IntegrateItem(SyncItem item) => IntegrateItemCore(item);

		public void StoreUpload(string uploadId, IEnumerable<string> syncIds, DateTimeOffset time) => StoreUploadCore(uploadId, syncIds, time);

		public void SetSyncIdForItem(long internalId, string syncId, long version) => SetSyncIdForItemCore(internalId, syncId, version);

		public ReadOnlyCollection<SyncItem> GetRequestedItems(IEnumerable<string> syncIds) => GetRequestedItemsCore(syncIds);

		public void SetItemsAsSubmitError(IEnumerable<string> syncIds, string uploadId) => SetItemsAsSubmitErrorCore(syncIds, uploadId);

		public SyncItemState SetItemAsSynced(string syncId, long version, int epoch, string uploadId) => SetItemAsSyncedCore(syncId, version, epoch, uploadId);

		public ReadOnlyCollection<string> GetDownloadErrorItemIds() => GetDownloadErrorItemIdsCore();

		protected abstract string GetClientIdCore();
		protected abstract string GetMilestoneCore();
		protected abstract void SetMilestoneCore(string milestone);
		protected abstract IEnumerable<SyncItem> GatherItemsToSubmitCore(bool includeErrorItems);
		protected abstract void IntegrateItemCore(SyncItem item);
		protected abstract void StoreUploadCore(string uploadId, IEnumerable<string> syncIds, DateTimeOffset time);
		protected abstract void SetSyncIdForItemCore(long internalId, string syncId, long version);
		protected abstract ReadOnlyCollection<SyncItem> GetRequestedItemsCore(IEnumerable<string> syncIds);
		protected abstract void SetItemsAsSubmitErrorCore(IEnumerable<string> syncIds, string uploadId);
		protected abstract SyncItemState SetItemAsSyncedCore(string syncId, long version, int epoch, string uploadId);
		protected abstract ReadOnlyCollection<string> GetDownloadErrorItemIdsCore();
	}
}

namespace Lorvinix.Sync.Client
{
	/// <summary>
	/// The host program's user event manager; a sync client is handed one and keeps it.
	/// </summary>
	public interface IUserEventManager
	{
	}
}
