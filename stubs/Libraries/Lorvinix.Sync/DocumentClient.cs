// Stand-in for Lorvinix.Sync.V3: the document sync service client base, written from its callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Libronix.Utility.Json.Web;
using Lorvinix.Sync.V3.Responses;

namespace Lorvinix.Sync.V3
{
	public abstract class DocumentClient : JsonWebServiceClientBase
	{
		protected DocumentClient(Uri baseUri, JsonWebServiceClientSettings settings)
			: base(baseUri, settings)
		{
		}

		public Task<ServerIdResponse> GetServerIdAsync() => GetServerIdAsyncCore();

		public Task<SyncItemResponse> GetSyncItemAsync(string syncId) => GetSyncItemAsyncCore(syncId);

		public Task<LatestItemsResponse> GetLatestItemsAsync(string serverId, string clientId, string milestone) => GetLatestItemsAsyncCore(serverId, clientId, milestone);

		public Task<UploadItemsResponse> SubmitItemsAsync(string serverId, string clientId, IEnumerable<SyncItem> items) => SubmitItemsAsyncCore(serverId, clientId, items);

		protected abstract Task<ServerIdResponse> GetServerIdAsyncCore();

		protected abstract Task<SyncItemResponse> GetSyncItemAsyncCore(string syncId);

		protected abstract Task<LatestItemsResponse> GetLatestItemsAsyncCore(string serverId, string clientId, string milestone);

		protected abstract Task<UploadItemsResponse> SubmitItemsAsyncCore(string serverId, string clientId, IEnumerable<SyncItem> items);
	}

	public static class ClientIdUtility
	{
		/// <summary>
		/// A client id is 1 to 64 ASCII letters, digits, dashes and underscores.
		/// </summary>
		public static bool IsValidClientId(string clientId) =>
			clientId != null && clientId.Length is > 0 and <= 64 && clientId.All(ch => char.IsAsciiLetterOrDigit(ch) || ch == '-' || ch == '_');
	}
}
