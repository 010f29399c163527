// Stand-in for the SermonWriter web service: the calls on whole documents (export, duplicate, history, find, suggestions, imports).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Packaging;
using Libronix.Globalization;
using Libronix.Utility;
using Libronix.Utility.Json;
using Lorvinix.SermonWriterApi.Client;
using Lorvinix.SermonWriterApi.Client.Dtos;
using Lorvinix.SermonWriterApi.Client.Import;
using Lorvinix.SermonWriterApi.Client.Import.Word;
using Lorvinix.SermonWriterApi.Client.Sync.Dtos;
using Lorvinix.Sync.V3;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using static Lorvinix.SermonWriterApi.Server.Program;

namespace Lorvinix.SermonWriterApi.Server
{
	public sealed partial class SermonWriterService
	{
		// Records on the heading an export of each kind asked (in place of an earlier one of that kind) and answers its ids.
		public IResult Export(string documentId, string kinds, ExportRequestDto request)
		{
			var asked = (kinds ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(SermonWriterExportKindMapper.Map).Distinct().ToList();
			if (asked.Count == 0 || asked.Contains(SermonWriterExportKind.Unknown))
				return Error(400, "other", "kinds must be known export kinds.");
			if (asked.Contains(SermonWriterExportKind.Proclaim) && request.ProclaimPresentationId.HasValue == request.GroupId.HasValue)
				return Error(400, "other", "A Proclaim export needs either proclaimPresentationId or groupId.");

			lock (m_lock)
			{
				if (FindDocId(documentId) is not string docId)
					return Error(400, "unknownDocument", "There is no document " + documentId + ".");
				var heading = GetCurrent(HeadingId(docId)).Item.MapForDownload(s_currentApiVersion);
				var externalId = heading.Heading.ExternalId;
				var now = DateTimeOffset.UtcNow;
				var response = new ExportResponseDto();
				var exports = heading.Heading.Exports.EmptyIfNull().Where(x => !asked.Contains(SermonWriterExportKindMapper.Map(x.Kind))).ToList();
				foreach (var kind in asked)
				{
					var id = kind switch
					{
						// a new presentation in a group gets an id made from the document and the group: exporting again finds it
						SermonWriterExportKind.Proclaim => (response.ProclaimPresentationId = request.ProclaimPresentationId ??
							new Guid(MD5.HashData(Encoding.UTF8.GetBytes(externalId + "/" + request.GroupId)))).Value.ToLowerNoDashString(),
						SermonWriterExportKind.SoundFaith => (response.SoundFaithSermonId = request.SoundFaithSermonId ?? ++m_lastSoundFaithId).Value.ToString(CultureInfo.InvariantCulture),
						SermonWriterExportKind.SermonPresenter => response.SermonPresenterId = "sp" + externalId,
						_ => docId,
					};
					exports.Add(new ExportInfoDto { Kind = SermonWriterExportKindMapper.Map(kind), Id = id, Date = now.UtcDateTime });
				}
				heading.Heading.Exports = exports.AsReadOnly();
				Store(heading, null, now);
				return Json(response);
			}
		}

		public IResult GetExportsWithoutExtras(DocumentExportsWithoutExtrasRequestDto request)
		{
			lock (m_lock)
			{
				return Json(new DocumentExportsWithoutExtrasResponseDto
				{
					DocumentExports = request.DocumentIds.EmptyIfNull().Select(id => (Id: id, Heading: GetCurrent(HeadingId(FindDocId(id) ?? ""))?.Item as DocumentHeadingSyncItem))
						.Where(x => x.Heading != null)
						.Select(x => new DocumentExportsWithoutExtrasDto { DocumentId = x.Id, Exports = SyncItemUtility.MapExportsForDownload(x.Heading.Exports ?? s_noExports, request.ApiVersion).exports })
						.ToReadOnlyCollection(),
				});
			}
		}

		// Copies the heading and the blocks into a new document (with its own external id and no exports), made by the user.
		public IResult Duplicate(HttpRequest request, string id)
		{
			lock (m_lock)
			{
				if (FindDocId(id) is not string docId)
					return NoDocument(id);
				var heading = GetCurrent(HeadingId(docId)).Item.MapForDownload(s_currentApiVersion).Heading;
				(heading.ExternalId, heading.Exports) = (null, null);
				var copyId = AddDocument(heading, GetBlocks(docId).Select(x => (SyncId.Parse(x.Id).BlockId, x.Block)).ToList(), null);
				GetList(m_revisions, copyId).Add(new RevisionDto { UserId = GetUserId(request), ModifiedDate = DateTime.UtcNow });
				return Json(new DuplicateSermonResponseDto { Id = copyId });
			}
		}

		// The revisions of the document, newest first: one per accepted upload that changed it.
		public IResult GetRevisionHistory(string id, int limit)
		{
			lock (m_lock)
			{
				return FindDocId(id) is string docId ? Json(new GetRevisionHistoryResponseDto { Revisions = m_revisions.GetValueOrDefault(docId).EmptyIfNull().Reverse().Take(limit).ToList() }) : NoDocument(id);
			}
		}

		public IResult GetBlocksAtDateTime(HttpRequest request, string id)
		{
			if (!DateTimeOffset.TryParse((string) request.Query["dateTime"], CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var time))
				return Error(400, "other", "dateTime must be an ISO 8601 date and time.");
			var apiVersion = QueryInt(request, "apiVersion") ?? s_currentApiVersion;
			lock (m_lock)
			{
				if (FindDocId(id) is not string docId)
					return NoDocument(id);
				var blocks = GetBlocks(docId, time).ToList();
				return Json(new GetBlocksAtDateTimeResponseDto
				{
					// what the current API version added to blocks is lost on an older client
					RequiresNewerApiVersion = apiVersion < s_currentApiVersion && blocks.Any(x => x.Block.EditablePassage != null || x.Block.EditableClipping != null),
					Blocks = blocks.Select(ToSermonBlock).ToList(),
				});
			}
		}

		// The distinct values of the field in the headings that start with the input.
		public IResult GetSuggestions(string field, string input)
		{
			if (!Enum.TryParse<SermonFieldAutoCompleteKind>(field, true, out var kind) || !Enum.IsDefined(kind))
				return Error(400, "other", "There is no field " + field + ".");
			Func<DocumentHeadingDto, IEnumerable<string>> getValues = kind switch
			{
				SermonFieldAutoCompleteKind.Author => x => [x.Author?.Name],
				SermonFieldAutoCompleteKind.Series => x => [x.Series],
				SermonFieldAutoCompleteKind.Topic => x => (x.Tags?.Topics).EmptyIfNull(),
				SermonFieldAutoCompleteKind.Venue => x => x.Occasions.EmptyIfNull().Select(y => y.Venue),
				_ => x => x.Occasions.EmptyIfNull().Select(y => y.Service),
			};
			lock (m_lock)
			{
				return Json(new GetSermonFieldAutoCompleteResponseDto
				{
					Suggestions = GetHeadings().SelectMany(x => getValues(x.Heading)).Where(x => x != null && x.StartsWith(input, StringComparison.OrdinalIgnoreCase))
						.Distinct(StringComparer.OrdinalIgnoreCase).Order(StringComparer.OrdinalIgnoreCase).ToList(),
				});
			}
		}

		// The documents whose title, or block text when asked, contains the query; a page of them.
		public IResult Find(FindSermonDocumentsRequestDto request)
		{
			var query = request.Query ?? "";
			lock (m_lock)
			{
				var found = GetHeadings().Where(x => Contains(x.Heading.Title, query) || request.IncludeBlockContent && GetBlocks(x.DocId).Any(y => Contains(GetText(y.Block.Content), query)));
				var (page, next) = Page(request.Sort == SermonDocumentSort.Title ? found.OrderBy(x => x.Heading.Title, StringComparer.OrdinalIgnoreCase) : found, request.Next, request.Limit ?? 20);
				return Json(new FindSermonDocumentsResponseDto
				{
					Sermons = page.Select(x => (x.DocId, x.Heading, Occasion: x.Heading.Occasions?.FirstOrDefault())).Select(x => new MatchedSermonDocumentDto
					{
						ExternalId = x.Heading.ExternalId,
						OccasionDate = x.Occasion?.Date,
						OccasionVenue = x.Occasion?.Venue,
						OccasionService = x.Occasion?.Service,
						OccasionIndex = x.Occasion == null ? null : 0,
						Document = ToDocument(x.DocId, x.Heading),
					}).ToList(),
					Next = next,
				});
			}
		}

		// Reads the CSV (ReadSermons) and adds a document per good row; a row with an error, or with the title and first occasion
		// of a document that is here, adds none. The messages are in the culture of the formatting locale.
		public IResult ImportCsv(ImportCsvRequestDto request)
		{
			Culture culture;
			try
			{
				culture = new Culture(request.FormattingLocales?.FirstOrDefault() ?? request.Language ?? "en");
			}
			catch (CultureNotFoundException e)
			{
				return Error(400, "other", e.Message);
			}
			// a column that the request doesn't name has its English name, e.g. PrivateNotes is "Private Notes"
			var header = request.LocalizedHeader ?? new ImportCsvLocalizedHeaderDto();
			foreach (var property in typeof(ImportCsvLocalizedHeaderDto).GetProperties().Where(x => x.GetValue(header) == null))
				property.SetValue(header, Regex.Replace(property.Name, "(?<=[a-z])(?=[A-Z])", " "));
			var parsed = SermonDocumentParseFromCsvUtility.ReadSermons(request.Csv, header, culture);
			var messages = new List<ImportCsvMessage>();
			var documents = new List<SermonDocumentDto>();
			if (parsed.HeaderErrorMessage != null)
				messages.Add(new ImportCsvMessage { Kind = ImportCsvMessageKind.Error, MessageContents = parsed.HeaderErrorMessage });
			string Localize(string key, params object[] args) => ClientResourceManagerUtility.GetFormattedLocalizedString(key, culture, args);
			lock (m_lock)
			{
				foreach (var row in parsed.RowResults.EmptyIfNull())
				{
					void Add(ImportCsvMessageKind kind, string message) => messages.Add(new ImportCsvMessage { Kind = kind, MessageContents = message, RowNumber = row.RowNumber });
					var sermon = row.CsvSermon;
					var tooLong = new[] { (header.Title, sermon?.Title, ImportCsvMaxFieldLengths.Title), (header.Series, sermon?.Series, ImportCsvMaxFieldLengths.Series), (header.Speaker, sermon?.AuthorName, ImportCsvMaxFieldLengths.Author) }
						.FirstOrDefault(x => x.Item2?.Length > x.Item3);
					var error = row.ErrorMessage ?? (sermon.Title.IsNullOrWhiteSpace() ? Localize("ImportCsvMessage_MissingTitle") :
						tooLong.Item1 != null ? Localize("ImportCsvMessage_FieldTooLongFormat", tooLong.Item1, tooLong.Item2.Length) : null);
					if (error != null)
					{
						Add(ImportCsvMessageKind.Error, error);
						continue;
					}

					var occasions = sermon.Occasions.EmptyIfNull().Select(x => (Given: x, Date: DateTime.TryParse(x.OccasionDate, culture.FormatCultureInfo, DateTimeStyles.None, out var date) ? date.Date : default(DateTime?))).ToList();
					var audience = Split(sermon.Audience).Select(x => (Name: x, Key: s_audiences.FirstOrDefault(key => culture.StringComparerIgnoreCase.Equals(x, Localize("SermonDocumentAudience_" + key))))).ToList();
					var first = occasions.FirstOrDefault();
					if (GetHeadings().Any(x => culture.StringComparerIgnoreCase.Equals(x.Heading.Title, sermon.Title) && x.Heading.Occasions?.FirstOrDefault()?.Date == first.Date && x.Heading.Occasions?.FirstOrDefault()?.Venue == GetNonblank(first.Given?.OccasionVenue)))
					{
						Add(ImportCsvMessageKind.SkippedDuplicate, Localize("ImportCsvMessage_SkippedDuplicate", sermon.Title, new[] { first.Date?.ToString("d", culture.FormatCultureInfo), first.Given?.OccasionVenue }.WhereNotNull().Join(", ")));
						continue;
					}
					foreach (var x in occasions.Where(x => x.Date == null && !x.Given.OccasionDate.IsNullOrWhiteSpace()))
						Add(ImportCsvMessageKind.Warning, Localize("ImportCsvMessage_OccasionDateFailed", x.Given.OccasionDate, sermon.Title));
					foreach (var x in audience.Where(x => x.Key == null))
						Add(ImportCsvMessageKind.Warning, Localize("ImportCsvMessage_AudienceFailed", x.Name));

					var heading = new DocumentHeadingDto
					{
						Title = sermon.Title,
						Author = sermon.AuthorName.IsNullOrWhiteSpace() ? null : new AuthorDto { Name = sermon.AuthorName },
						Series = GetNonblank(sermon.Series),
						Tags = new DocumentTagsDto { References = Split(sermon.ReferenceTags), Topics = Split(sermon.TopicTags) },
						Audience = audience.Select(x => x.Key).WhereNotNull().ToReadOnlyCollection(),
						Notes = GetNonblank(sermon.Notes),
						Description = GetNonblank(sermon.Description),
						LectionaryInfo = GetNonblank(sermon.LectionaryDay + sermon.LectionarySeason + sermon.LectionaryYear) == null ? null : new LectionaryInfoDto { LectionaryDay = GetNonblank(sermon.LectionaryDay), LectionarySeason = GetNonblank(sermon.LectionarySeason), LectionaryYear = GetNonblank(sermon.LectionaryYear) },
						Occasions = occasions.Select(x => new OccasionInfoDto { Date = x.Date, Venue = GetNonblank(x.Given.OccasionVenue), Service = GetNonblank(x.Given.OccasionService) }).ToReadOnlyCollection(),
						Language = request.Language,
					};
					var document = ToDocument(AddDocument(heading, [], null), heading);
					document.Content.Import = true;
					documents.Add(document);
				}
			}
			return Json(new ImportCsvResultDto
			{
				InvalidCsvFile = parsed.HeaderErrorMessage != null,
				DocumentSkippedCount = messages.Count(x => x.Kind == ImportCsvMessageKind.SkippedDuplicate),
				WarningCount = messages.Count(x => x.Kind == ImportCsvMessageKind.Warning),
				ErrorCount = messages.Count(x => x.Kind == ImportCsvMessageKind.Error),
				Messages = messages.Select(x => x.ToDisplayString(culture)).ToReadOnlyCollection(),
				Documents = documents.AsReadOnly(),
			});
		}

		// The sermon in the Word file (WordImporter), for the client to add: unlike a CSV row, it holds all that the file has.
		public IResult ImportWord(ImportWordRequestDto request)
		{
			try
			{
				return Json(new ImportWordResultDto { Document = WordImporter.ImportSermon(request.FileName, request.File) });
			}
			catch (Exception e) when (e is ArgumentException or FormatException or IOException or InvalidDataException or OpenXmlPackageException)
			{
				return Error(400, "other", "The file is not a Word document that can be imported: " + e.Message);
			}
		}

		private SermonDocumentDto ToDocument(string docId, DocumentHeadingDto heading) => new SermonDocumentDto
		{
			Title = heading.Title,
			Content = new SermonContentDto
			{
				Info = new SermonInfoDto { Author = heading.Author?.Name, Series = heading.Series },
				Blocks = GetBlocks(docId).Select(ToSermonBlock).ToReadOnlyCollection(),
			},
		};

		private static SermonBlockDto ToSermonBlock(SyncItemDto item)
		{
			var block = item.Block;
			var clipping = block.Clipping;
			return new SermonBlockDto
			{
				Id = SyncId.Parse(item.Id).BlockId,
				Kind = block.Kind,
				Indent = block.Indent,
				Content = GetContent(block.Content),
				Passage = block.Passage == null ? null : new SermonPassageDto { Reference = new SermonReferenceDto { Raw = block.Passage.Reference, Text = block.Passage.Reference } },
				Clipping = clipping == null ? null : new SermonClippingDto
				{
					Resource = clipping.Resource == null ? null : new SermonResourceDto { Id = clipping.Resource.Id, Title = clipping.Resource.Title, Version = clipping.Resource.Version },
					TextRange = new SermonTextRangeDto { Position = clipping.Position, Saved = clipping.TextRange },
					Title = clipping.Title,
				},
			};
		}

		// A block's sync content holds its content items as JSON; content that is not such JSON is one item of plain text.
		private static ReadOnlyCollection<SermonBlockContentItemDto> GetContent(string content)
		{
			try
			{
				return JsonUtility.FromJson<ReadOnlyCollection<SermonBlockContentItemDto>>(content ?? "[]") ?? new ReadOnlyCollection<SermonBlockContentItemDto>([]);
			}
			catch (JsonException)
			{
				return new[] { new SermonBlockContentItemDto { Text = content } }.ToReadOnlyCollection();
			}
		}

		private static IResult NoDocument(string id) => Error(404, "notFound", "There is no document " + id + ".");

		private static string GetText(string content) => GetContent(content).Select(x => x.Text).Join("");

		private static bool Contains(string text, string query) => text != null && text.Contains(query, StringComparison.OrdinalIgnoreCase);

		private static string GetNonblank(string value) => value.IsNullOrWhiteSpace() ? null : value;

		private static ReadOnlyCollection<string> Split(string values) => (values ?? "").Split([',', ';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToReadOnlyCollection();

		private static readonly string[] s_audiences = ["conference", "general", "kids", "men", "other", "women", "youthGroup"];
		private static readonly IReadOnlyList<ExportInfo> s_noExports = [];

		private int m_lastSoundFaithId;
	}
}
