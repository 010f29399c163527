// Stand-in for Lorvinix.Sync.V3: a sync client whose one pass runs through the steps that a derived client overrides, written from its callers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Libronix.Utility;
using Libronix.Utility.Logging;
using Libronix.Utility.Threading;
using Lorvinix.Sync.Client;
using Lorvinix.Sync.V3.Responses;

namespace Lorvinix.Sync.V3
{
	public sealed class DownloadResult
	{
		public SyncStatus Status { get; set; }
		public SyncItem SyncItem { get; set; }
	}

	public abstract class SyncV3Client
	{
		protected SyncV3Client(Func<SyncClientRepository> openRepository, DocumentClient client, TimeSpan? syncUploadDelay, IUserEventManager userEventManager)
		{
			m_openRepository = openRepository ?? throw new ArgumentNullException(nameof(openRepository));
			m_client = client ?? throw new ArgumentNullException(nameof(client));
			m_syncUploadDelay = syncUploadDelay;
			m_userEventManager = userEventManager;
		}

		/// <summary>
		/// One sync pass: creates new items, submits local changes, downloads what changed since the repository's milestone and applies the upload results.
		/// </summary>
		public async Task<SyncStatus> SyncAsync(IWorkState workState)
		{
			var repository = m_openRepository();
			var serverIdResponse = await m_client.GetServerIdAsync().ConfigureAwait(false);
			if (serverIdResponse.OK == null)
				return await HandleResponseErrorsAsync(repository, serverIdResponse).ConfigureAwait(false);
			var serverId = serverIdResponse.OK.ServerId;
			var clientId = repository.GetClientId();

			var status = await CreateNewItemsAsync(repository, serverId, clientId, workState).ConfigureAwait(false);
			if (status != SyncStatus.Succeeded)
				return status;

			if (m_syncUploadDelay.HasValue)
				await Task.Delay(m_syncUploadDelay.Value).ConfigureAwait(false);
			foreach (var batch in GetBatchedItemsToSubmit(repository, false, null))
			{
				if ((status = await SubmitAsync(repository, serverId, clientId, batch, workState).ConfigureAwait(false)) != SyncStatus.Succeeded)
					return status;
			}

			foreach (var syncId in repository.GetDownloadErrorItemIds())
			{
				var download = await TryDownloadAsync(repository, syncId).ConfigureAwait(false);
				if (download.Status == SyncStatus.Succeeded)
					repository.IntegrateItem(download.SyncItem);
			}

			while (true)
			{
				if (workState.Canceled)
					return SyncStatus.Cancelled;
				var response = await m_client.GetLatestItemsAsync(serverId, clientId, repository.GetMilestone()).ConfigureAwait(false);
				if (response.OK == null)
					return await HandleResponseErrorsAsync(repository, response).ConfigureAwait(false);
				var latest = response.OK;

				foreach (var item in latest.Items.EmptyIfNull().Where(x => IsValidSyncId(x.RenderedSyncId)))
				{
					if ((status = await DownloadMissingParentItemsAsync(repository, item).ConfigureAwait(false)) != SyncStatus.Succeeded)
						return status;
					repository.IntegrateItem(item);
				}

				foreach (var upload in latest.Uploads.EmptyIfNull())
				{
					foreach (var success in upload.Success.EmptyIfNull())
						repository.SetItemAsSynced(success.Id, success.Version, success.Epoch, upload.Id);
					if (upload.Errors != null && upload.Errors.Count != 0)
					{
						foreach (var error in upload.Errors)
							Log.Error(StringUtility.FormatInvariant("The server refused {0}: {1} {2}", error.Id, error.ErrorCode, error.Message));
						repository.SetItemsAsSubmitError(upload.Errors.Select(x => x.Id), upload.Id);
					}
					foreach (var conflict in upload.Conflicts.EmptyIfNull().Where(x => x.Recommended != null))
						repository.IntegrateItem(conflict.Recommended);
				}

				if (latest.Requests != null && latest.Requests.Count != 0)
				{
					var requested = repository.GetRequestedItems(latest.Requests);
					if (requested.Count != 0 && (status = await SubmitAsync(repository, serverId, clientId, requested, workState).ConfigureAwait(false)) != SyncStatus.Succeeded)
						return status;
				}

				repository.SetMilestone(latest.Milestone);
				if (!latest.Partial)
					return SyncStatus.Succeeded;
			}
		}

		protected abstract string ShortNameCore { get; }

		protected Logger Log => m_log ??= LogManager.GetLogger(ShortNameCore);

		protected abstract Task<SyncStatus> CreateNewItemsAsync(SyncClientRepository repository, string serverId, string clientId, IWorkState workState);

		protected abstract IEnumerable<ReadOnlyCollection<SyncItem>> GetBatchedItemsToSubmit(SyncClientRepository repository, bool includeErrorItems, int? maxItems);

		protected virtual bool IsValidSyncId(string syncId) => syncId != null;

		protected virtual Task<SyncStatus> DownloadMissingParentItemsAsync(SyncClientRepository repository, SyncItem syncItem) => Task.FromResult(SyncStatus.Succeeded);

		protected virtual SyncStatus HandleBadRequest(BadRequestResponse badRequest) => SyncStatus.ServerFailure;

		/// <summary>
		/// Downloads one item; an item that fails validation is a failure.
		/// </summary>
		protected async Task<DownloadResult> TryDownloadAsync(SyncClientRepository repository, string syncId)
		{
			var response = await m_client.GetSyncItemAsync(syncId).ConfigureAwait(false);
			if (response.OK == null)
				return new DownloadResult { Status = response.NotFound ? SyncStatus.ServerFailure : await HandleResponseErrorsAsync(repository, response).ConfigureAwait(false) };
			if (response.OK is InvalidSyncItem invalid)
			{
				Log.Error(StringUtility.FormatInvariant("Downloaded an invalid item {0}: {1}", syncId, invalid.ValidationErrors.Join(" ")));
				return new DownloadResult { Status = SyncStatus.ServerFailure };
			}
			return new DownloadResult { Status = SyncStatus.Succeeded, SyncItem = response.OK };
		}

		/// <summary>
		/// Gives the status of a failed response: a bad request is the derived client's to judge.
		/// </summary>
		protected Task<SyncStatus> HandleResponseErrorsAsync(SyncClientRepository repository, DocumentResponse response)
		{
			if (response.BadRequestResponse != null)
				return Task.FromResult(HandleBadRequest(response.BadRequestResponse));
			if (response.NotAcceptableResponse != null)
				Log.Error("The server accepts none of this client's content types: " + response.NotAcceptableResponse.AcceptableTypes.EmptyIfNull().Join(", "));
			else if (response.UnavailableResponse != null)
				Log.Warn("The server is unavailable: " + response.UnavailableResponse.Code);
			else if (!response.NotFound)
				return Task.FromResult(SyncStatus.Unexpected);
			return Task.FromResult(SyncStatus.ServerFailure);
		}

		private async Task<SyncStatus> SubmitAsync(SyncClientRepository repository, string serverId, string clientId, IReadOnlyList<SyncItem> items, IWorkState workState)
		{
			if (workState.Canceled)
				return SyncStatus.Cancelled;
			var response = await m_client.SubmitItemsAsync(serverId, clientId, items).ConfigureAwait(false);
			if (response.Accepted == null)
				return response.RequestEntityTooLarge ? SyncStatus.ServerFailure : await HandleResponseErrorsAsync(repository, response).ConfigureAwait(false);
			repository.StoreUpload(response.Accepted.UploadId, items.Select(x => x.RenderedSyncId), DateTimeOffset.UtcNow);
			return SyncStatus.Succeeded;
		}

		private readonly Func<SyncClientRepository> m_openRepository;
		private readonly DocumentClient m_client;
		private readonly TimeSpan? m_syncUploadDelay;
		private readonly IUserEventManager m_userEventManager;
		private Logger m_log;
	}
}
