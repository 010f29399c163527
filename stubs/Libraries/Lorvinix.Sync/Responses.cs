// Stand-in for Lorvinix.Sync.V3.Responses: the sync service's responses as the sync client sees them, written from their callers.
using System.Collections.ObjectModel;
using Libronix.Utility.Json.Web;

namespace Lorvinix.Sync.V3.Responses
{
	/// <summary>
	/// The failures that every document service call can give.
	/// </summary>
	public abstract class DocumentResponse : AutoWebServiceResponse
	{
		public BadRequestResponse BadRequestResponse { get; set; }
		public NotAcceptableResponse NotAcceptableResponse { get; set; }
		public UnavailableResponse UnavailableResponse { get; set; }
		public bool NotFound { get; set; }
	}

	public sealed class BadRequestResponse
	{
		public string Code { get; set; }
		public string Message { get; set; }
	}

	public sealed class NotAcceptableResponse
	{
		public ReadOnlyCollection<string> AcceptableTypes { get; set; }
	}

	public sealed class UnavailableResponse
	{
		public string Code { get; set; }
	}

	public sealed class ServerIdResponse : DocumentResponse
	{
		public ServerIdInfo OK { get; set; }
	}

	public sealed class ServerIdInfo
	{
		public string ServerId { get; set; }
		public ReadOnlyCollection<PreviousServerId> PreviousIds { get; set; }
	}

	public sealed class PreviousServerId
	{
		public string ServerId { get; set; }
		public int Epoch { get; set; }
	}

	public sealed class SyncItemResponse : DocumentResponse
	{
		public SyncItem OK { get; set; }
	}

	public sealed class LatestItemsResponse : DocumentResponse
	{
		public LatestItems OK { get; set; }
	}

	public sealed class LatestItems
	{
		public ReadOnlyCollection<SyncItem> Items { get; set; }
		public string Milestone { get; set; }
		public bool Partial { get; set; }
		public ReadOnlyCollection<string> Requests { get; set; }
		public ReadOnlyCollection<UploadResult> Uploads { get; set; }
	}

	public sealed class UploadResult
	{
		public string Id { get; set; }
		public ReadOnlyCollection<SuccessfulItem> Success { get; set; }
		public ReadOnlyCollection<ConflictingItem> Conflicts { get; set; }
		public ReadOnlyCollection<ErrorItem> Errors { get; set; }
	}

	public sealed class SuccessfulItem
	{
		public string Id { get; set; }
		public long Version { get; set; }
		public int Epoch { get; set; }
	}

	public sealed class ConflictingItem
	{
		public string Id { get; set; }
		public SyncItem Recommended { get; set; }
	}

	public sealed class ErrorItem
	{
		public string Id { get; set; }
		public string ErrorCode { get; set; }
		public string Message { get; set; }
	}

	public sealed class UploadItemsResponse : DocumentResponse
	{
		public UploadInfo Accepted { get; set; }
		public bool RequestEntityTooLarge { get; set; }
	}

	public sealed class UploadInfo
	{
		public string UploadId { get; set; }
	}
}
