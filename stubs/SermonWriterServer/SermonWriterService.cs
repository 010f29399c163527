// Stand-in for the SermonWriter web service: the in-memory store of documents (a heading and blocks each) and its sync calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Libronix.Utility;
using Lorvinix.SermonWriterApi.Client;
using Lorvinix.SermonWriterApi.Client.Dtos;
using Lorvinix.SermonWriterApi.Client.Sync.Dtos;
using Lorvinix.Sync.V3;
using Microsoft.AspNetCore.Http;
using static Lorvinix.SermonWriterApi.Server.Program;

namespace Lorvinix.SermonWriterApi.Server
{
	// Keeps every accepted change of every item in order; an item is as its last change left it. A change's sequence number
	// is its place in that order; a milestone is the sequence number up to which a client has seen the changes.
	public sealed partial class SermonWriterService
	{
		public SermonWriterService(string serverId, IReadOnlyList<string> previousServerIds, int pageSize)
		{
			m_serverId = serverId;
			m_previousIds = previousServerIds.Select((x, i) => new PreviousServerIdDto { ServerId = x, Epoch = i }).ToReadOnlyCollection();
			m_epoch = previousServerIds.Count;
			m_pageSize = Math.Max(1, pageSize);
		}

		public IResult GetServerId() => Json(new ServerIdResponseDto { ServerId = m_serverId, PreviousIds = m_previousIds });

		// A document whose heading has the posted external id, and a placeholder title until the client uploads its own.
		public IResult CreateDocument(HttpRequest request, CreateDocumentHeadingDto body)
		{
			if (CheckClient(request) is IResult error)
				return error;
			if (GuidUtility.TryFromLowerNoDashString(body?.ExternalId) is null)
				return Error(400, "other", "externalId must be a lower, no-dash GUID.");
			lock (m_lock)
			{
				// a second request for the external id gets the document that the first one created
				var docId = FindDocId(body.ExternalId) ?? AddDocument(new DocumentHeadingDto { Title = "Untitled", ExternalId = body.ExternalId }, [], request.Query["clientId"]);
				return Json(GetCurrent(HeadingId(docId)).Item.MapForDownload(GetApiVersion(request)), 201);
			}
		}

		// Stores each item whose version is the stored one (or that is new) with the next version; an item that fails validation,
		// or whose document is not here, is an error. The results wait for the client's next sync/down.
		public IResult Upload(HttpRequest request, SubmitItemsRequestDto body)
		{
			if (CheckClient(request) is IResult error)
				return error;
			if (body?.Items == null || body.Items.Count == 0)
				return Error(400, "other", "items must not be empty.");
			string clientId = request.Query["clientId"];
			var apiVersion = GetApiVersion(request);
			var result = new UploadResultDto { Id = Guid.NewGuid().ToLowerNoDashString() };
			var (success, conflicts, errors, docIds) = (new List<SuccessfulItemDto>(), new List<ConflictingItemDto>(), new List<ErrorItemDto>(), new HashSet<string>());
			lock (m_lock)
			{
				var now = DateTimeOffset.UtcNow;
				foreach (var dto in body.Items)
				{
					try
					{
						var item = dto.MapForUpload(apiVersion) ?? throw new ArgumentException("An item must not be null.");
						var syncId = SyncId.Parse(item.RenderedSyncId);
						var heading = GetCurrent(HeadingId(syncId.DocId))?.Dto.Heading;
						var stored = GetCurrent(item.RenderedSyncId);
						if (heading == null || syncId.Kind == SyncItemKind.Document)
						{
							errors.Add(new ErrorItemDto { Id = dto.Id, ErrorCode = "unknownDocument", Message = "The item's document is not here." });
						}
						else if (stored != null && stored.Dto.Version != dto.Version)
						{
							conflicts.Add(new ConflictingItemDto { Id = dto.Id, Recommended = stored.Item.MapForDownload(apiVersion) });
						}
						else
						{
							var next = item.MapForDownload(s_currentApiVersion);
							if (next.Heading != null)
								(next.Heading.ExternalId, next.Heading.GroupId, next.Heading.Exports) = (heading.ExternalId, heading.GroupId, heading.Exports);
							success.Add(new SuccessfulItemDto { Id = dto.Id, Version = Store(next, clientId, now).Dto.Version.Value, Epoch = m_epoch });
							docIds.Add(syncId.DocId);
						}
					}
					catch (ArgumentException e)
					{
						errors.Add(new ErrorItemDto { Id = dto?.Id, ErrorCode = "invalidItem", Message = e.Message });
					}
				}
				foreach (var docId in docIds)
					GetList(m_revisions, docId).Add(new RevisionDto { UserId = GetUserId(request), ModifiedDate = now.UtcDateTime });
				(result.Success, result.Conflicts, result.Errors) = (success.AsReadOnly(), conflicts.AsReadOnly(), errors.AsReadOnly());
				GetList(m_uploadResults, clientId).Add(result);
			}
			return Json(new SubmitItemsResponseDto { UploadId = result.Id }, 202);
		}

		// The items changed since the milestone, each as it is now, but not those that this client changed last (it has them);
		// a page at most, Partial when more remain; then the results of the client's uploads, given once.
		public IResult GetLatestItems(HttpRequest request)
		{
			if (CheckClient(request) is IResult error)
				return error;
			string clientId = request.Query["clientId"], milestone = request.Query["milestone"];
			long seen = 0;
			if (milestone != null && !long.TryParse(milestone, NumberStyles.None, CultureInfo.InvariantCulture, out seen))
				return Error(400, "other", "milestone must be one that this server gave.");
			lock (m_lock)
			{
				var changed = m_changes.Skip((int) Math.Min(seen, m_changes.Count)).Where(x => GetCurrent(x.Dto.Id) == x && x.ClientId != clientId).Take(m_pageSize + 1).ToList();
				var page = changed.Take(m_pageSize).ToList();
				m_uploadResults.Remove(clientId, out var uploads);
				return Json(new GetLatestItemsResponseDto
				{
					Milestone = (changed.Count > m_pageSize ? page[^1].Seq : m_changes.Count).ToString(CultureInfo.InvariantCulture),
					Partial = changed.Count > m_pageSize,
					Items = page.Select(x => x.Item.MapForDownload(GetApiVersion(request))).ToReadOnlyCollection(),
					Uploads = uploads?.AsReadOnly(),
				});
			}
		}

		public IResult GetItem(HttpRequest request, string id)
		{
			if (SyncId.TryParse(id) is not { Kind: not SyncItemKind.Document })
				return Error(400, "other", "The id must be the sync id of a heading or a block.");
			lock (m_lock)
				return GetCurrent(id) is Change change ? Json(change.Item.MapForDownload(GetApiVersion(request))) : Error(404, "notFound", "There is no item " + id + ".");
		}

		// The stand-in's Authorization convention: "User 42" is the user whose id is 42; any other header, or none, is user 0.
		private static int GetUserId(HttpRequest request)
		{
			var parts = request.Headers.Authorization.ToString().Split(' ');
			return parts.Length == 2 && parts[0] == "User" && int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out var userId) ? userId : 0;
		}

		private static int GetApiVersion(HttpRequest request) => SyncContentType.MapToApiVersion(request.Headers.Accept.ToString());

		private IResult CheckClient(HttpRequest request)
		{
			string serverId = request.Query["serverId"];
			if (serverId != m_serverId)
				return Error(400, BadRequestCode.WrongServerId, StringUtility.FormatInvariant("This is server {0}, not {1}.", m_serverId, serverId));
			return ClientIdUtility.IsValidClientId(request.Query["clientId"]) ? null : Error(400, "other", "clientId must be a well-formed client ID.");
		}

		// Stores the item as the next version of its id, with the server's epoch and the time, through the current API version.
		private Change Store(SyncItemDto dto, string clientId, DateTimeOffset time)
		{
			(dto.Version, dto.Epoch, dto.ModifiedDate) = ((GetCurrent(dto.Id)?.Dto.Version ?? 0) + 1, m_epoch, time);
			var mapped = dto.MapForDownload(s_currentApiVersion);
			if (mapped is not SermonWriterSyncItem item)
				throw new ArgumentException(((InvalidSyncItem) mapped).ValidationErrors.Join(" "));
			var change = new Change(m_changes.Count + 1, clientId, item, item.MapForDownload(s_currentApiVersion));
			m_changes.Add(change);
			return m_current[dto.Id] = change;
		}

		// Adds a document, numbered after the others, with its heading and then its blocks.
		private string AddDocument(DocumentHeadingDto heading, IEnumerable<(string Id, BlockDto Block)> blocks, string clientId)
		{
			var docId = (m_docIds.Count + 1).ToString(CultureInfo.InvariantCulture);
			m_docIds.Add(docId);
			heading.ExternalId ??= Guid.NewGuid().ToLowerNoDashString();
			var now = DateTimeOffset.UtcNow;
			Store(new SyncItemDto { Id = HeadingId(docId), Heading = heading }, clientId, now);
			foreach (var (id, block) in blocks)
				Store(new SyncItemDto { Id = docId + "/blocks/" + id, Block = block }, clientId, now);
			return docId;
		}

		// The id of a document that is here (not deleted), from its id or from its external id as a GUID in any format.
		private string FindDocId(string id)
		{
			if (GetCurrent(HeadingId(id ?? ""))?.Dto.Heading != null)
				return id;
			return Guid.TryParse(id, out var guid) ? GetHeadings().FirstOrDefault(x => x.Heading.ExternalId == guid.ToLowerNoDashString()).DocId : null;
		}

		private IEnumerable<(string DocId, DocumentHeadingDto Heading)> GetHeadings() =>
			m_docIds.Select(x => (DocId: x, Heading: GetCurrent(HeadingId(x))?.Dto.Heading)).Where(x => x.Heading != null);

		// A document's blocks in rank order, as they are now or as they stood at the time.
		private IEnumerable<SyncItemDto> GetBlocks(string docId, DateTimeOffset? time = null) =>
			m_changes.Where(x => x.Dto.Id.StartsWith(docId + "/blocks/", StringComparison.Ordinal) && (time == null ? GetCurrent(x.Dto.Id) == x : x.Dto.ModifiedDate <= time))
				.GroupBy(x => x.Dto.Id).Select(x => x.Last().Dto).Where(x => x.Block != null).OrderBy(x => x.Block.Rank).ThenBy(x => x.Id, StringComparer.Ordinal);

		private Change GetCurrent(string syncId) => m_current.GetValueOrDefault(syncId);

		private static string HeadingId(string docId) => docId + "/heading";

		private static List<T> GetList<T>(Dictionary<string, List<T>> lists, string key) => lists.TryGetValue(key, out var list) ? list : lists[key] = new List<T>();

		private sealed record Change(long Seq, string ClientId, SermonWriterSyncItem Item, SyncItemDto Dto);

		private static readonly int s_currentApiVersion = SyncContentType.Current.ApiVersion;

		private readonly string m_serverId;
		private readonly ReadOnlyCollection<PreviousServerIdDto> m_previousIds;
		private readonly int m_epoch;
		private readonly int m_pageSize;
		private readonly object m_lock = new object();
		private readonly List<Change> m_changes = new List<Change>();
		private readonly Dictionary<string, Change> m_current = new Dictionary<string, Change>();
		private readonly List<string> m_docIds = new List<string>();
		private readonly Dictionary<string, List<UploadResultDto>> m_uploadResults = new Dictionary<string, List<UploadResultDto>>();
		private readonly Dictionary<string, List<RevisionDto>> m_revisions = new Dictionary<string, List<RevisionDto>>();
	}
}
