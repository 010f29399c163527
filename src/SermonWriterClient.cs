/*
 * Wraps a sermon-document web service for two kinds of callers: the sync engine, through the
 * `DocumentClient` overrides for server ID, single item, latest items and upload, and application
 * code, through export, import, search, calendar, revision-history and suggestion calls. Every
 * call builds a request with `CreateRequest`, giving a route and an anonymous object of
 * parameters, then optionally sets the method, Accept type and JSON body, and awaits a typed
 * response whose properties each stand for one possible outcome. Sync calls receive a
 * `SermonWriterResponse` subclass and convert it into the matching base response type. When the
 * success property is null, `MapCommonResponses` copies only the error outcomes instead.
 * `OnRequestCreated` attaches the version header and the optional authorization header captured by
 * the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Libronix.Utility;
using Libronix.Utility.Json;
using Libronix.Utility.Json.Web;
using Libronix.Utility.Net;
using Lorvinix.SermonWriterApi.Client.Dtos;
using Lorvinix.SermonWriterApi.Client.Sync.Dtos;
using Lorvinix.Sync.V3;
using Lorvinix.Sync.V3.Responses;

namespace Lorvinix.SermonWriterApi.Client
{
	/// <summary>
	/// Sealed client; all per-instance state is the two readonly fields set in the constructor, so
	/// one instance can be shared across calls.
	/// </summary>
	public sealed class SermonWriterClient : DocumentClient
	{
		/// <summary>
		/// A null `authorizationHeader` means requests carry no Authorization header. The compact
		/// output settings are passed only to the create-document and upload bodies; the other JSON
		/// bodies use the overload without settings.
		/// </summary>
		public SermonWriterClient(Uri baseUri, JsonWebServiceClientSettings settings, String authorizationHeader = null)
			: base(baseUri, settings)
		{
			m_authorizationHeader = authorizationHeader;
			m_outputSettings = new JsonOutputSettings { IsIndented = false };
		}

		/// <summary>
		/// Validation runs in this order: null, then blank, then format. So a null clientId raises
		/// ArgumentNullException, and "  " raises ArgumentException before the format check runs.
		/// </summary>
		public async Task<CreateSyncItemResponse> CreateDocumentAsync(String serverId, String clientId, Guid externalId)
		{
			if (serverId == null)
				throw new ArgumentNullException(nameof(serverId));
			if (serverId.IsNullOrWhiteSpace())
				throw new ArgumentException("serverId must not be empty or whitespace.", nameof(serverId));
			if (clientId == null)
				throw new ArgumentNullException(nameof(clientId));
			if (clientId.IsNullOrWhiteSpace())
				throw new ArgumentException("clientId must not be empty or whitespace.", nameof(clientId));
			if (!ClientIdUtility.IsValidClientId(clientId))
				throw new ArgumentException("clientId must be a well-formed client ID.", nameof(clientId));
			var r = await CreateRequest<CreateSyncItemResponse>("sync/docs", new { serverId, clientId })
					.WithPostMethod()
					.WithAccept(SyncContentType.Current.DocumentHeading)
					.WithJsonContent(new CreateDocumentHeadingDto { ExternalId = externalId.ToLowerNoDashString() }, m_outputSettings)
					.GetResponseAsync()
					.ConfigureAwait(false);

			// On failure a fresh response is built, so the caller sees `Created` as null with only
			// the error outcome set.
			return r.Created == null ? MapCommonResponses<CreateSyncItemResponse>(r) : r;
		}

		/// <summary>
		/// Exactly one of `ProclaimPresentationId` and `GroupId` must be set when Proclaim is
		/// requested. Other kinds need neither.
		/// </summary>
		public Task<ExportResponse> ExportAsync(Guid documentId, IEnumerable<SermonWriterExportKind> kinds, ExportRequestDto request)
		{
			// Materialized once because `kinds` is enumerated twice: once for the Proclaim check
			// and once to build the query value.
			var kindsCollection = kinds.ToReadOnlyCollection();
			if (kindsCollection.Contains(SermonWriterExportKind.Proclaim))
			{
				// Equal `HasValue` flags mean both or neither are set. For example, both null
				// gives true == true and throws, while only `GroupId` set gives false != true and
				// passes.
				if (request.ProclaimPresentationId.HasValue == request.GroupId.HasValue)
					throw new ArgumentException("Either request.PresentationId or request.GroupId must be set if the export kinds contain Proclaim.", nameof(request));
			}
			// Each kind is mapped to its wire name and the names are joined with commas into one
			// `kinds` value, e.g. two kinds become "a,b".
			return CreateRequest<ExportResponse>("documents/{documentId}/export", new { documentId, kinds = kindsCollection.Select(SermonWriterExportKindMapper.Map).Join(",") })
				.WithPostMethod()
				.WithJsonContent(request)
				.GetResponseAsync();
		}

        /// <summary>
        /// The current API version travels in the body alongside the IDs. The response type is
        /// returned as-is, without mapping.
        /// </summary>
        public Task<GetExportsWithoutExtrasResponse> GetExportsWithoutExtrasAsync(IReadOnlyList<String> documentIds, CancellationToken cancellationToken)
        {
            var request = new DocumentExportsWithoutExtrasRequestDto { DocumentIds = documentIds, ApiVersion = SyncContentType.Current.ApiVersion };
            return CreateRequest<GetExportsWithoutExtrasResponse>("sync/exports/withoutExtras")
                .WithPostMethod()
                .WithJsonContent(request)
                .GetResponseAsync(cancellationToken);
        }

		public Task<ImportCsvResponse> ImportCsvAsync(ImportCsvRequestDto request)
		{
			return CreateRequest<ImportCsvResponse>("import/csv")
				.WithPostMethod()
				.WithJsonContent(request)
				.GetResponseAsync();
		}

		public Task<ImportWordResponse> ImportWordAsync(ImportWordRequestDto request)
		{
			return CreateRequest<ImportWordResponse>("import/word")
				.WithPostMethod()
				.WithJsonContent(request)
				.GetResponseAsync();
		}

		public Task<FindSermonDocumentsResponse> FindSermonDocumentsAsync(FindSermonDocumentsRequestDto request, CancellationToken cancellationToken)
		{
			return CreateRequest<FindSermonDocumentsResponse>("documents/find")
				.WithPostMethod()
				.WithJsonContent(request)
				.GetResponseAsync(cancellationToken);
		}

		/// <summary>
		/// `limit` defaults to 100. `next` is passed unchanged, so a null value leaves it unset for
		/// the first call.
		/// </summary>
		public Task<ListCalendarsResponse> ListCalendarsAsync(String language, CancellationToken cancellationToken, String next = null, int limit = 100, bool includeAllRegions = false)
		{
			return CreateRequest<ListCalendarsResponse>("calendars", new { language, next, limit, includeAllRegions })
				.GetResponseAsync(cancellationToken);
		}

		/// <summary>
		/// The effective limit is resolved as follows. With `endDate` set, limit becomes null
		/// whatever was passed, e.g. limit 10 plus an end date sends no limit. Without `endDate`, a
		/// null limit becomes 100 and an explicit 25 stays 25. Both dates are sent as ISO 8601
		/// strings.
		/// </summary>
		public Task<GetCalendarEventsResponse> GetCalendarEventsAsync(string calendarId, string language, CancellationToken cancellationToken, String next = null, DateTime? startDate = null, DateTime? endDate = null, Int32? limit = null, String defaultHolidayRegion = null)
		{
			// don't use limit if endDate is specified, because the server lets limit take precedence over endDate
			return CreateRequest<GetCalendarEventsResponse>("calendars/{calendarId}/events", new { calendarId, language, next, limit = endDate.HasValue ? default(Int32?) : limit ?? 100, startDate = startDate.HasValue ? startDate.Value.ToIso8601() : null, endDate = endDate.HasValue ? endDate.Value.ToIso8601() : null, defaultHolidayRegion })
				.GetResponseAsync(cancellationToken);
		}

		/// <summary>
		/// POST with no body. The ID is a string here, unlike the Guid IDs in the other document
		/// calls.
		/// </summary>
		public Task<DuplicateSermonResponse> DuplicateSermon(string documentId, CancellationToken cancellationToken)
		{
			return CreateRequest<DuplicateSermonResponse>("documents/{documentId}/duplicateAsCurrentUser", new { documentId })
				.WithPostMethod()
				.GetResponseAsync(cancellationToken);
		}

		/// <summary>
		/// Requests up to 2000 entries unless the caller passes another limit.
		/// </summary>
		public Task<GetRevisionHistoryResponse> GetRevisionHistory(Guid documentId, CancellationToken cancellationToken, int limit = 2000)
		{
			return CreateRequest<GetRevisionHistoryResponse>("revisionHistory/{documentId}", new { documentId, limit })
				.GetResponseAsync(cancellationToken);
		}

		/// <summary>
		/// Convenience overload that pins the API version to the current sync content type.
		/// </summary>
		public Task<GetBlocksAtDateTimeResponse> GetBlocksAtDateTime(Guid documentId, DateTime dateTime, CancellationToken cancellationToken)
		{
			return GetBlocksAtDateTime(documentId, dateTime, SyncContentType.Current.ApiVersion, cancellationToken);
		}

		public Task<GetBlocksAtDateTimeResponse> GetBlocksAtDateTime(Guid documentId, DateTime dateTime, int apiVersion, CancellationToken cancellationToken)
		{
			return CreateRequest<GetBlocksAtDateTimeResponse>("revisionHistory/{documentId}/blocksAtDateTime", new { documentId, dateTime = dateTime.ToIso8601(), apiVersion })
				.GetResponseAsync(cancellationToken);
		}

		/// <summary>
		/// The route is formatted by hand, so the enum contributes its name as a path segment.
		/// `userInput` is escaped with `Uri.EscapeDataString`, so characters such as "/" or "?" in
		/// typed text stay inside their segment instead of changing the path or query.
		/// </summary>
		public Task<GetSermonFieldAutoSuggestionsResponse> GetSermonFieldAutoSuggestions(SermonFieldAutoCompleteKind field, String userInput, String language, CancellationToken cancellationToken)
		{
			return CreateRequest<GetSermonFieldAutoSuggestionsResponse>(String.Format("suggestions/{0}/{1}?language={2}", field, Uri.EscapeDataString(userInput), language))
				.GetResponseAsync(cancellationToken);
		}

		/// <summary>
		/// A null `PreviousIds` list is treated as empty, so a successful result always has a
		/// non-null collection. Each entry is copied field by field into the base library's type.
		/// </summary>
		protected override async Task<ServerIdResponse> GetServerIdAsyncCore()
		{
			var r = await CreateRequest<GetServerIdResponse>("/sync")
					.WithAccept(SyncContentType.Current.ServerId)
					.GetResponseAsync()
					.ConfigureAwait(false);

			return r.OK != null ? new ServerIdResponse { OK = new ServerIdInfo { ServerId = r.OK.ServerId, PreviousIds = r.OK.PreviousIds.EmptyIfNull().Select(previousId => new PreviousServerId { Epoch = previousId.Epoch, ServerId = previousId.ServerId }).ToReadOnlyCollection() } } : MapCommonResponses<ServerIdResponse>(r);
		}

		/// <summary>
		/// Only a null ID throws; a malformed one is reported in-band without contacting the
		/// server.
		/// </summary>
		protected override async Task<SyncItemResponse> GetSyncItemAsyncCore(String syncId)
		{
			if (syncId == null)
				throw new ArgumentNullException(nameof(syncId));

			var parsedSyncId = SyncId.TryParse(syncId);
			// An unparseable ID yields an OK response holding an `InvalidSyncItem` with an
			// explanatory message, so callers handle it like any downloaded item.
			if (parsedSyncId == null)
				return new SyncItemResponse { OK = new InvalidSyncItem(syncId, new[] { "Attempted to download an item with an invalid sync id." }, false, null, null, DateTimeOffset.UtcNow, null) };

			// The parsed kind selects the Accept type. A kind missing from `s_syncItemMimeTypes`
			// makes the dictionary indexer throw `KeyNotFoundException` before any request is
			// sent.
			var r = await CreateRequest<GetSyncItemResponse>("sync/docs/" + syncId)
					.WithAccept(s_syncItemMimeTypes[parsedSyncId.Kind])
					.GetResponseAsync()
					.ConfigureAwait(false);

			return r.OK != null ? new SyncItemResponse { OK = r.OK.MapForDownload(SyncContentType.Current.ApiVersion) } : MapCommonResponses<SyncItemResponse>(r);
		}

		/// <summary>
		/// Uses the same null, blank and format checks on the IDs as `CreateDocumentAsync`.
		/// `milestone` is passed through unvalidated.
		/// </summary>
		protected override async Task<LatestItemsResponse> GetLatestItemsAsyncCore(String serverId, String clientId, String milestone)
		{
			if (serverId == null)
				throw new ArgumentNullException(nameof(serverId));
			if (serverId.IsNullOrWhiteSpace())
				throw new ArgumentException("serverId must not be empty or whitespace.", nameof(serverId));
			if (clientId == null)
				throw new ArgumentNullException(nameof(clientId));
			if (clientId.IsNullOrWhiteSpace())
				throw new ArgumentException("clientId must not be empty or whitespace.", nameof(clientId));
			if (!ClientIdUtility.IsValidClientId(clientId))
				throw new ArgumentException("clientId must be a well-formed client ID.", nameof(clientId));

			var r = await CreateRequest<GetLatestItemsResponse>("sync/down", new { serverId, clientId, milestone })
					.WithAccept(SyncContentType.Current.Down)
					.GetResponseAsync()
					.ConfigureAwait(false);

			// Downloaded items and conflict recommendations are mapped with the current API
			// version. Null item, conflict, error and success lists become empty. A null `Uploads`
			// stays null through `?.`, so callers can tell "no upload results" from "empty
			// results".
			return r.OK != null ? new LatestItemsResponse { OK = new LatestItems { Items = r.OK.Items.EmptyIfNull().Select(y => y.MapForDownload(SyncContentType.Current.ApiVersion)).ToReadOnlyCollection(), Milestone = r.OK.Milestone, Partial = r.OK.Partial, Requests = r.OK.Requests, Uploads = r.OK.Uploads?.Select(upload => new UploadResult
			{
				Id = upload.Id,
				Conflicts = upload.Conflicts.EmptyIfNull().Select(conflict => new ConflictingItem { Id = conflict.Id, Recommended = conflict.Recommended.MapForDownload(SyncContentType.Current.ApiVersion) }).ToReadOnlyCollection(),
				Errors = upload.Errors.EmptyIfNull().Select(error => new ErrorItem { ErrorCode = error.ErrorCode, Id = error.Id, Message = error.Message }).ToReadOnlyCollection(),
				Success = upload.Success.EmptyIfNull().Select(success => new SuccessfulItem { Id = success.Id, Epoch = success.Epoch, Version = success.Version }).ToReadOnlyCollection(),
			}).ToReadOnlyCollection() } } : MapCommonResponses<LatestItemsResponse>(r);
		}

		/// <summary>
		/// Processing order matters here: map, validate, then reject empty input. Validation over
		/// zero items finds nothing, so empty input reaches the `items must not be empty` check.
		/// Invalid items throw before any network call.
		/// </summary>
		protected override async Task<UploadItemsResponse> SubmitItemsAsyncCore(String serverId, String clientId, IEnumerable<SyncItem> items)
		{
			if (items == null)
				throw new ArgumentNullException(nameof(items));
			if (serverId == null)
				throw new ArgumentNullException(nameof(serverId));
			if (serverId.IsNullOrWhiteSpace())
				throw new ArgumentException("serverId must not be empty or whitespace.", nameof(serverId));
			if (clientId == null)
				throw new ArgumentNullException(nameof(clientId));
			if (clientId.IsNullOrWhiteSpace())
				throw new ArgumentException("clientId must not be empty or whitespace.", nameof(clientId));
			if (!ClientIdUtility.IsValidClientId(clientId))
				throw new ArgumentException("clientId must be a well-formed client ID: " + clientId, nameof(clientId));
			if (items == null)
				throw new ArgumentNullException(nameof(items));

			var mappedItems = items.Select(x => x.MapForUpload(SyncContentType.Current.ApiVersion)).ToReadOnlyCollection();
			// Errors from every mapped item are gathered, so a single exception lists all
			// problems, one per line.
			var validationErrors = mappedItems.SelectMany(x => SyncItemUtility.GetValidationErrorsForUpload(x)).ToList();
			if (validationErrors.Count != 0)
				throw new InvalidOperationException("One or more mapped items did not pass validation:" + Environment.NewLine + validationErrors.Join(Environment.NewLine));

			if (mappedItems.Count == 0)
				throw new ArgumentException("items must not be empty.", nameof(items));

			var r = await CreateRequest<SubmitItemsResponse>("sync/up", new { serverId, clientId })
					.WithJsonContent(new SubmitItemsRequestDto { Items = mappedItems }, m_outputSettings)
					.WithPostMethod()
					.WithAccept(SyncContentType.Current.Up)
					.GetResponseAsync()
					.ConfigureAwait(false);

			// Checked before `Accepted`: an oversized upload returns a response carrying only this
			// flag, with no error outcomes mapped.
			if (r.RequestEntityTooLarge)
				return new UploadItemsResponse { RequestEntityTooLarge = r.RequestEntityTooLarge };

			return r.Accepted != null ? new UploadItemsResponse { Accepted = new UploadInfo { UploadId = r.Accepted.UploadId } } : MapCommonResponses<UploadItemsResponse>(r);
		}

		/// <summary>
		/// The auth-version header is added every time this runs. Authorization is added only when
		/// the constructor received a value.
		/// </summary>
		protected override void OnRequestCreated(WebServiceRequestBase request)
		{
			var headers = new WebHeaderCollection { { "x-lorvinix-auth-version", "1.0" } };
			if (m_authorizationHeader != null)
				headers["Authorization"] = m_authorizationHeader;
			request.WithAdditionalHeaders(headers);
		}

		/// <summary>
		/// Copies the bad-request, not-acceptable, not-found and unavailable outcomes, converting
		/// each DTO to the base library's type. Success properties keep their defaults, so the
		/// result never reports success.
		/// </summary>
		private static T MapCommonResponses<T>(SermonWriterResponse response)
			where T : DocumentResponse, new()
		{
			return new T
			{
				BadRequestResponse = response.BadRequest == null ? null : new BadRequestResponse { Code = response.BadRequest.Code, Message = response.BadRequest.Message },
				NotAcceptableResponse = response.NotAcceptable == null ? null : new NotAcceptableResponse { AcceptableTypes = response.NotAcceptable.AcceptableTypes },
				NotFound = response.NotFound,
				UnavailableResponse = response.ServiceUnavailable == null ? null : new UnavailableResponse { Code = response.ServiceUnavailable.Code },
			};
		}

		/// <summary>
		/// Success is signalled by `Created` rather than `OK`; `CreateDocumentAsync` tests this
		/// property.
		/// </summary>
		public sealed class CreateSyncItemResponse : SermonWriterResponse
		{
			public SyncItemDto Created { get; set; }
		}

		/// <summary>
		/// The non-sync response types below derive from `AutoWebServiceResponse` rather than
		/// `SermonWriterResponse` and reach callers unmapped, so callers inspect `OK`, `BadRequest`
		/// or `NotFound` directly.
		/// </summary>
		public sealed class GetExportsWithoutExtrasResponse : AutoWebServiceResponse
		{
			public DocumentExportsWithoutExtrasResponseDto OK { get; set; }

			public BadRequestResponseDto BadRequest { get; set; }
		}

		public sealed class ExportResponse : AutoWebServiceResponse
		{
			public ExportResponseDto OK { get; set; }

			public BadRequestResponseDto BadRequest { get; set; }
		}

		public sealed class ImportCsvResponse : AutoWebServiceResponse
		{
			public ImportCsvResultDto OK { get; set; }

			public BadRequestResponseDto BadRequest { get; set; }
		}

		public sealed class ImportWordResponse : AutoWebServiceResponse
		{
			public ImportWordResultDto OK { get; set; }

			public BadRequestResponseDto BadRequest { get; set; }
		}

		public sealed class FindSermonDocumentsResponse : AutoWebServiceResponse
		{
			public FindSermonDocumentsResponseDto OK { get; set; }

			public BadRequestResponseDto BadRequest { get; set; }
		}

		public sealed class ListCalendarsResponse : AutoWebServiceResponse
		{
			public ListCalendarsResponseDto OK { get; set; }

			public BadRequestResponseDto BadRequest { get; set; }
		}

		public sealed class DuplicateSermonResponse : AutoWebServiceResponse
		{
			public DuplicateSermonResponseDto OK { get; set; }
			public Boolean NotFound { get; set; }
		}

		public sealed class GetRevisionHistoryResponse : AutoWebServiceResponse
		{
			public GetRevisionHistoryResponseDto OK { get; set; }
			public BadRequestResponseDto BadRequest { get; set; }
			public bool NotFound { get; set; }
		}

		public sealed class GetBlocksAtDateTimeResponse : AutoWebServiceResponse
		{
			public GetBlocksAtDateTimeResponseDto OK { get; set; }
			public BadRequestResponseDto BadRequest { get; set; }
			public bool NotFound { get; set; }
		}

		public sealed class GetSermonFieldAutoSuggestionsResponse : AutoWebServiceResponse
		{
			public GetSermonFieldAutoCompleteResponseDto OK { get; set; }
			public BadRequestResponseDto BadRequest { get; set; }
			public bool NotFound { get; set; }
		}

		public sealed class GetCalendarEventsResponse : AutoWebServiceResponse
		{
			public GetCalendarEventsResponseDto OK { get; set; }
			public BadRequestResponseDto BadRequest { get; set; }
			public bool NotFound { get; set; }
		}

		public sealed class GetSyncItemResponse : SermonWriterResponse
		{
			public SyncItemDto OK { get; set; }
		}

		public sealed class GetServerIdResponse : SermonWriterResponse
		{
			public ServerIdResponseDto OK { get; set; }
		}

		/// <summary>
		/// Success is `Accepted`, holding the upload ID. `RequestEntityTooLarge` is a flag, checked
		/// first in `SubmitItemsAsyncCore`.
		/// </summary>
		public sealed class SubmitItemsResponse : SermonWriterResponse
		{
			public SubmitItemsResponseDto Accepted { get; set; }
			public Boolean RequestEntityTooLarge { get; set; }
		}

		public sealed class GetLatestItemsResponse : SermonWriterResponse
		{
			public GetLatestItemsResponseDto OK { get; set; }
		}

		/// <summary>
		/// Base for the sync-call responses: it carries the error outcomes that
		/// `MapCommonResponses` reads, alongside `NotFound` from `DocumentResponse`.
		/// </summary>
		public abstract class SermonWriterResponse : DocumentResponse
		{
			public BadRequestResponseDto BadRequest { get; set; }
			public NotAcceptableResponseDto NotAcceptable { get; set; }
			public UnavailableResponseDto ServiceUnavailable { get; set; }
		}

		/// <summary>
		/// Sent verbatim as the Authorization header; null suppresses it.
		/// </summary>
		private readonly String m_authorizationHeader;
		private readonly JsonOutputSettings m_outputSettings;
		/// <summary>
		/// Maps each sync item kind to its Accept type for single-item downloads; only the two
		/// kinds listed here can be fetched.
		/// </summary>
		private static readonly Dictionary<SyncItemKind, String> s_syncItemMimeTypes = new Dictionary<SyncItemKind, String>
		{
			{ SyncItemKind.DocumentHeading, SyncContentType.Current.DocumentHeading },
			{ SyncItemKind.Block, SyncContentType.Current.Block },
		};
	}
}
