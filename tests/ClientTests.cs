// Tests of each SermonWriterClient call against the stand-in server, and of the failures that the client maps or throws.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Libronix.Utility.Json;
using Libronix.Utility.Json.Web;
using Lorvinix.SermonWriterApi.Client.Dtos;
using Lorvinix.SermonWriterApi.Client.Sync.Dtos;
using Lorvinix.Sync.V3;
using Xunit;

namespace Lorvinix.SermonWriterApi.Client.Tests
{
	/// <summary>
	/// Tests in this collection share one server fixture, so documents that other tests made stay
	/// on the server; each test keeps apart by using fresh GUIDs, its own client id and words built
	/// from that id.
	/// </summary>
	[Collection("server")]
	public sealed class ClientTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own client id but the
		/// same running server.
		/// </summary>
		public ClientTests(ServerFixture server)
		{
			m_server = server;
			// The server reads this Authorization value as user 42, which is the user that the
			// revision history expects for the helpers' uploads.
			m_client = server.CreateClient("User 42");
		}

		[Fact]
		public async Task ServerIdAndPreviousIdsComeFromTheSettings()
		{
			// A separate server with its own settings, disposed at the end, so the shared
			// fixture's id is left alone; alpha and beta get epochs 0 and 1 from their places in
			// the list.
			await using var app = ServerFixture.Start(out var baseUri, "--ServerId", "gamma", "--PreviousServerIds", "alpha,beta");
			var info = (await new SermonWriterClient(baseUri, new JsonWebServiceClientSettings()).GetServerIdAsync()).OK;

			Assert.Equal("gamma", info.ServerId);
			Assert.Equal(new[] { "alpha 0", "beta 1" }, info.PreviousIds.Select(x => x.ServerId + " " + x.Epoch));
		}

		[Fact]
		public async Task CreatedDocumentIsAHeadingWithTheExternalId()
		{
			var externalId = Guid.NewGuid();
			var created = (await m_client.CreateDocumentAsync(await GetServerIdAsync(), m_clientId, externalId)).Created;

			Assert.Matches("^[0-9]+/heading$", created.Id);
			// The first store of an id gets version 0 + 1.
			Assert.Equal(1, created.Version);
			Assert.Equal(externalId.ToString("N"), created.Heading.ExternalId);
		}

		[Fact]
		public async Task SubmittedItemsGetTheNextVersionOrAreConflictsOrErrors()
		{
			// The helper creates the heading at version 1 and uploads the title over it, so the
			// stored heading is at version 2.
			var (docId, _) = await CreateDocumentAsync("First title");
			// The stale heading (version 1 against stored 2) becomes a conflict, the new block
			// with no version succeeds at version 1, and the block of document 404404 has no
			// heading to belong to, so it becomes an unknownDocument error.
			var upload = (await m_client.SubmitItemsAsync(await GetServerIdAsync(), m_clientId, [Heading(docId, 1, "Stale title"), Block(docId, "b1", "Hello"), Block("404404", "b1", "Lost")])).Accepted;
			// The results of all of this client's uploads come back together, including the one
			// from the helper, so the upload id picks this one out.
			var result = Assert.Single((await m_client.GetLatestItemsAsync(await GetServerIdAsync(), m_clientId, null)).OK.Uploads, x => x.Id == upload.UploadId);

			var conflict = Assert.Single(result.Conflicts);
			Assert.Equal("First title", ((DocumentHeadingSyncItem) conflict.Recommended).Title);
			Assert.Equal(2, conflict.Recommended.Version);
			var success = Assert.Single(result.Success);
			Assert.Equal(docId + "/blocks/b1 1", success.Id + " " + success.Version);
			Assert.Equal("404404/blocks/b1 unknownDocument", result.Errors.Select(x => x.Id + " " + x.ErrorCode).Single());
		}

		[Fact]
		public async Task LatestItemsAreTheOtherClientsChangesSinceTheMilestoneAPageAtATime()
		{
			// A page size of 2 splits the three changes below into two pages.
			await using var app = ServerFixture.Start(out var baseUri, "--PageSize", "2");
			var client = new SermonWriterClient(baseUri, new JsonWebServiceClientSettings());
			var serverId = (await client.GetServerIdAsync()).OK.ServerId;
			// The heading takes sequence 1 and the two blocks take 2 and 3 on this fresh server.
			var docId = SyncId.Parse((await client.CreateDocumentAsync(serverId, "writer", Guid.NewGuid())).Created.Id).DocId;
			await client.SubmitItemsAsync(serverId, "writer", [Block(docId, "b1", "One"), Block(docId, "b2", "Two")]);

			// With no milestone all three changes count; three is more than the page, so the first
			// two are returned as Partial with milestone 2, the last one's sequence.
			var first = (await client.GetLatestItemsAsync(serverId, "reader", null)).OK;
			// Skipping two changes leaves b2 alone, so the milestone becomes the change count, 3.
			var second = (await client.GetLatestItemsAsync(serverId, "reader", first.Milestone)).OK;
			// The writer's own changes are left out, but the result of its upload is handed to it
			// once.
			var own = (await client.GetLatestItemsAsync(serverId, "writer", null)).OK;

			Assert.Equal(new[] { docId + "/heading", docId + "/blocks/b1" }, first.Items.Select(x => x.RenderedSyncId));
			Assert.True(first.Partial);
			Assert.Equal(docId + "/blocks/b2", Assert.Single(second.Items).RenderedSyncId);
			Assert.False(second.Partial);
			Assert.Equal("3", second.Milestone);
			Assert.Empty(own.Items);
			Assert.Equal(2, Assert.Single(own.Uploads).Success.Count);
		}

		[Fact]
		public async Task SyncItemIsTheStoredItem()
		{
			var (docId, _) = await CreateDocumentAsync("Item title");
			await SubmitAsync(Block(docId, "b1", "Stored text"));

			// Reading an item needs no server id or client id.
			var heading = (DocumentHeadingSyncItem) (await m_client.GetSyncItemAsync(docId + "/heading")).OK;
			var block = (BlockSyncItem) (await m_client.GetSyncItemAsync(docId + "/blocks/b1")).OK;
			Assert.Equal("Item title 2", heading.Title + " " + heading.Version);
			// The block's content is a JSON array of content items, as the Block helper writes it.
			Assert.Equal("Stored text", Assert.Single(JsonUtility.FromJson<SermonBlockContentItemDto[]>(block.Content)).Text);
		}

		[Fact]
		public async Task ExportIsRecordedOnTheHeadingWithItsIds()
		{
			var (docId, externalId) = await CreateDocumentAsync("Exported");
			var presentationId = Guid.NewGuid();
			var response = (await m_client.ExportAsync(externalId, [SermonWriterExportKind.Proclaim, SermonWriterExportKind.SoundFaith, SermonWriterExportKind.SermonPresenter],
				new ExportRequestDto { ProclaimPresentationId = presentationId, SoundFaithSermonId = 31 })).OK;
			var heading = (DocumentHeadingSyncItem) (await m_client.GetSyncItemAsync(docId + "/heading")).OK;

			Assert.Equal(presentationId, response.ProclaimPresentationId);
			Assert.Equal(31, response.SoundFaithSermonId);
			// The SermonPresenter id is built from the external id in no-dash form.
			Assert.Equal("sp" + externalId.ToString("N"), response.SermonPresenterId);
			Assert.Equal(new[] { "Proclaim " + presentationId.ToString("N"), "SoundFaith 31", "SermonPresenter " + response.SermonPresenterId }, heading.Exports.Select(x => x.Kind + " " + x.Id));
			// An external id with no document here gives a bad request rather than not found.
			Assert.NotNull((await m_client.ExportAsync(Guid.NewGuid(), [SermonWriterExportKind.Local], new ExportRequestDto())).BadRequest);
		}

		[Fact]
		public async Task ExportsWithoutExtrasAreTheExportsOfEachDocumentThatIsHere()
		{
			var (docId, externalId) = await CreateDocumentAsync("Exported twice");
			await m_client.ExportAsync(externalId, [SermonWriterExportKind.Local, SermonWriterExportKind.Proclaim], new ExportRequestDto { GroupId = 5 });

			// The unknown id 404404 is left out, so only the created document comes back.
			var document = Assert.Single((await m_client.GetExportsWithoutExtrasAsync([docId, "404404"], CancellationToken.None)).OK.DocumentExports);
			Assert.Equal(docId, document.DocumentId);
			Assert.Equal(new[] { "local", "proclaim" }, document.Exports.Select(x => x.Kind));
			// A local export's id is the document id itself.
			Assert.Equal(docId, document.Exports[0].Id);
		}

		[Fact]
		public async Task CsvImportAddsADocumentPerGoodRowAndAMessagePerBadOne()
		{
			// Row 1 is the header; row 2 is good, row 3 lacks a title and row 4 has four fields
			// for three columns; the title holds the client id, so only this test's import can
			// match it.
			var request = new ImportCsvRequestDto { Csv = "Title,Speaker,Series\nCsv " + m_clientId + ",Ann Lee,Psalms\n,Bob,\na,b,c,d\n", Language = "en" };
			var result = (await m_client.ImportCsvAsync(request)).OK;
			// Importing the same rows again skips the document that the first import added.
			var again = (await m_client.ImportCsvAsync(request)).OK;

			var document = Assert.Single(result.Documents);
			Assert.Equal("Csv " + m_clientId + " Ann Lee Psalms", document.Title + " " + document.Content.Info.Author + " " + document.Content.Info.Series);
			Assert.Equal(2, result.ErrorCount);
			Assert.Collection(result.Messages, x => Assert.StartsWith("Row 3: Error: ", x), x => Assert.StartsWith("Row 4: Error: ", x));
			Assert.Empty(again.Documents);
			Assert.Equal(1, again.DocumentSkippedCount);
		}

		[Fact]
		public async Task WordImportGivesTheSermonInTheFile()
		{
			using var stream = new MemoryStream();
			// The package must be disposed before the stream is read, so that its parts are
			// written out.
			using (var word = WordprocessingDocument.Create(stream, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
			{
				var main = word.AddMainDocumentPart();
				// The styles part gives the Title style that marks the first paragraph as the
				// sermon's title.
				main.AddNewPart<StyleDefinitionsPart>().Styles = new Styles();
				main.Document = new Document(new Body(
					new Paragraph(new ParagraphProperties(new ParagraphStyleId { Val = "Title" }), new Run(new Text("Living Water"))),
					new Paragraph(new Run(new RunProperties(new Bold()), new Text("Come")), new Run(new Text("and drink")))));
			}
			var sermon = (await m_client.ImportWordAsync(new ImportWordRequestDto { FileName = "water.docx", File = stream.ToArray() })).OK.Document;

			Assert.Equal("Living Water", sermon.Title);
			// The second block holds both runs, each with its own bold flag.
			Assert.Equal(new[] { "Come True", "and drink False" }, sermon.Content.Blocks[1].Content.Select(x => x.Text + " " + x.Bold));
		}

		[Fact]
		public async Task FindMatchesTitlesAndBlockTextAPageAtATime()
		{
			// A word unique to this test, since the shared server holds other tests' documents.
			var word = "w" + m_clientId;
			await CreateDocumentAsync("Alpha " + word);
			await CreateDocumentAsync("Beta " + word);
			var (third, _) = await CreateDocumentAsync("Gamma");
			await SubmitAsync(Block(third, "b1", "text with " + word));

			// The query is upper case to match lower-case text, with two results per page, sorted
			// by title.
			async Task<FindSermonDocumentsResponseDto> FindAsync(bool includeBlockContent, string next = null) => (await m_client.FindSermonDocumentsAsync(
				new FindSermonDocumentsRequestDto { Query = word.ToUpperInvariant(), IncludeBlockContent = includeBlockContent, Limit = 2, Next = next, Sort = SermonDocumentSort.Title }, CancellationToken.None)).OK;
			var first = await FindAsync(true);
			// Gamma matches only through its block text, so it sorts after Alpha and Beta and
			// falls on the second page.
			var second = await FindAsync(true, first.Next);

			Assert.Equal(new[] { "Alpha " + word, "Beta " + word }, first.Sermons.Select(x => x.Document.Title));
			Assert.Equal("Gamma text with " + word, second.Sermons.Single().Document.Title + " " + second.Sermons.Single().Document.Content.Blocks.Single().Content.Single().Text);
			Assert.Null(second.Next);
			// Without block content only two documents match, which fills one page with nothing
			// after it.
			Assert.Null((await FindAsync(false)).Next);
		}

		[Fact]
		public async Task CalendarsAreTheOnesOfTheLanguageAndRegion()
		{
			async Task<ListCalendarsResponseDto> ListAsync(string language, bool includeAllRegions, string next = null) =>
				(await m_client.ListCalendarsAsync(language, CancellationToken.None, next, 2, includeAllRegions)).OK;
			// American English without other regions gives just two calendars, so no next page.
			var american = await ListAsync("en-US", false);
			var all = await ListAsync("en", true);

			Assert.Equal(new[] { "christianYear", "usHolidays" }, american.Calendars.Select(x => x.Id));
			Assert.Null(american.Next);
			// English across all regions has a third calendar, on the page after the first two.
			Assert.Equal("gbHolidays holiday", (await ListAsync("en", true, all.Next)).Calendars.Select(x => x.Id + " " + x.Kind).Single());
			// The titles come back in the requested language.
			Assert.Equal(new[] { "Año cristiano", "Días festivos de Estados Unidos" }, (await ListAsync("es", true)).Calendars.Select(x => x.Title));
		}

		[Fact]
		public async Task CalendarEventsAreTheOnesInTheDateRange()
		{
			var inRange = (await m_client.GetCalendarEventsAsync("christianYear", "es", CancellationToken.None,
				startDate: new DateTime(2027, 1, 1, 0, 0, 0, DateTimeKind.Utc), endDate: new DateTime(2027, 3, 1, 0, 0, 0, DateTimeKind.Utc))).OK;
			var limited = (await m_client.GetCalendarEventsAsync("christianYear", "en", CancellationToken.None, limit: 2)).OK;

			Assert.Equal(new[] { "Tiempo de Navidad", "Epifanía", "Miércoles de Ceniza" }, inRange.Events.Select(x => x.Title));
			// With a limit of 2 the next token is "2".
			Assert.Equal("First Sunday of Advent 2", limited.Events[0].Title + " " + limited.Next);
			// An unknown calendar is not found rather than empty.
			Assert.True((await m_client.GetCalendarEventsAsync("noSuchCalendar", "en", CancellationToken.None)).NotFound);
		}

		[Fact]
		public async Task DuplicateCopiesTheHeadingAndBlocksIntoANewDocument()
		{
			var (docId, externalId) = await CreateDocumentAsync("Original");
			await SubmitAsync(Block(docId, "b1", "Copied text"));

			// Duplication finds the document by its external id in no-dash form and gives a new
			// document id.
			var copyId = (await m_client.DuplicateSermon(externalId.ToString("N"), CancellationToken.None)).OK.Id;
			var heading = (DocumentHeadingSyncItem) (await m_client.GetSyncItemAsync(copyId + "/heading")).OK;
			Assert.NotEqual(docId, copyId);
			Assert.Equal("Original", heading.Title);
			Assert.NotEqual(externalId, heading.ExternalId);
			Assert.Contains("Copied text", ((BlockSyncItem) (await m_client.GetSyncItemAsync(copyId + "/blocks/b1")).OK).Content);
			// An id that is no document here is not found.
			Assert.True((await m_client.DuplicateSermon("404404", CancellationToken.None)).NotFound);
		}

		[Fact]
		public async Task RevisionHistoryHasTheUserAndTimeOfEachUpload()
		{
			var (docId, externalId) = await CreateDocumentAsync("Revised");
			var before = DateTime.UtcNow;
			// A second client sends user 7 under the same client id; only this upload and the
			// helper's heading upload add revisions, since creating a document adds none.
			await m_server.CreateClient("User 7").SubmitItemsAsync(await GetServerIdAsync(), m_clientId, [Block(docId, "b1", "By seven")]);

			var revisions = (await m_client.GetRevisionHistory(externalId, CancellationToken.None)).OK.Revisions;
			// The newest revision comes first: user 7 here, then user 42 from the helper.
			Assert.Equal(new[] { 7, 42 }, revisions.Select(x => x.UserId));
			Assert.InRange(revisions[0].ModifiedDate, before, DateTime.UtcNow);
			// A limit of 1 keeps only the newest revision.
			Assert.Equal(7, Assert.Single((await m_client.GetRevisionHistory(externalId, CancellationToken.None, 1)).OK.Revisions).UserId);
		}

		[Fact]
		public async Task BlocksAtDateTimeAreTheBlocksAsTheyStoodThen()
		{
			var (docId, externalId) = await CreateDocumentAsync("Dated");
			await SubmitAsync(Block(docId, "b1", "Then"));
			// The wait puts the second upload in a later whole second than the first.
			await Task.Delay(1100); // the client sends whole seconds
			var then = DateTime.UtcNow;
			// Version 1 is the stored version of b1, so this upload replaces it rather than
			// conflicting.
			await SubmitAsync(Block(docId, "b1", "Now", 1));

			// At the earlier time the block stood as "Then"; one second past now covers the second
			// upload even after it is cut to whole seconds.
			foreach (var (time, text) in new[] { (then, "Then"), (DateTime.UtcNow.AddSeconds(1), "Now") })
				Assert.Equal(text, Assert.Single(Assert.Single((await m_client.GetBlocksAtDateTime(externalId, time, CancellationToken.None)).OK.Blocks).Content).Text);
		}

		[Fact]
		public async Task SuggestionsAreTheDistinctStoredValuesThatStartWithTheInput()
		{
			var prefix = "S" + m_clientId;
			// The lower-case Psalms repeats the first value in another case, and the last value
			// only contains the prefix rather than starting with it.
			foreach (var series in new[] { prefix + " Psalms", prefix + " Romans", prefix + " psalms", "Other " + prefix })
				await CreateDocumentAsync("Sermon", series);

			var suggestions = (await m_client.GetSermonFieldAutoSuggestions(SermonFieldAutoCompleteKind.Series, prefix.ToLowerInvariant(), "en", CancellationToken.None)).OK.Suggestions;
			// The match ignores case, and the repeat in another case appears once.
			Assert.Equal(new[] { prefix + " Psalms", prefix + " Romans" }, suggestions);
		}

		[Fact]
		public async Task FailuresAreMappedOrThrown()
		{
			// The server rejects a server id that is not its own with the WrongServerId code.
			Assert.Equal(BadRequestCode.WrongServerId, (await m_client.CreateDocumentAsync("wrong-server", m_clientId, Guid.NewGuid())).BadRequestResponse.Code);
			Assert.True((await m_client.GetSyncItemAsync("404404/heading")).NotFound);
			var serverId = await GetServerIdAsync();
			// A malformed client id makes the call throw rather than return a result.
			await Assert.ThrowsAsync<ArgumentException>(() => m_client.GetLatestItemsAsync(serverId, "not a client id", null));
			// A Proclaim export without a presentation id throws as well.
			await Assert.ThrowsAsync<ArgumentException>(() => m_client.ExportAsync(Guid.NewGuid(), [SermonWriterExportKind.Proclaim], new ExportRequestDto()));
		}

		/// <summary>
		/// Every sync call must carry the server's own id, or it is rejected.
		/// </summary>
		private async Task<string> GetServerIdAsync() => (await m_client.GetServerIdAsync()).OK.ServerId;

		private async Task<(string DocId, Guid ExternalId)> CreateDocumentAsync(string title, string series = null)
		{
			var externalId = Guid.NewGuid();
			var docId = SyncId.Parse((await m_client.CreateDocumentAsync(await GetServerIdAsync(), m_clientId, externalId)).Created.Id).DocId;
			// Version 1 matches the created heading, so the title replaces the placeholder and the
			// heading ends at version 2.
			await SubmitAsync(Heading(docId, 1, title, series));
			return (docId, externalId);
		}

		private async Task SubmitAsync(params SyncItem[] items) => Assert.NotNull((await m_client.SubmitItemsAsync(await GetServerIdAsync(), m_clientId, items)).Accepted);

		/// <summary>
		/// The server keeps the stored heading's external id, group and exports, so leaving them
		/// unset here does not clear them.
		/// </summary>
		private static SyncItem Heading(string docId, long version, string title, string series = null) =>
			new SyncItemDto { Id = docId + "/heading", Version = version, Heading = new DocumentHeadingDto { Title = title, Series = series } }.MapForUpload(SyncContentType.Current.ApiVersion);

		/// <summary>
		/// A null version is for a block that is not stored yet; replacing one needs its stored
		/// version.
		/// </summary>
		private static SyncItem Block(string docId, string blockId, string text, long? version = null) => new SyncItemDto
		{
			Id = docId + "/blocks/" + blockId,
			Version = version,
			Block = new BlockDto { Kind = "paragraph", Content = JsonUtility.ToJson(new[] { new SermonBlockContentItemDto { Text = text } }) },
		}.MapForUpload(SyncContentType.Current.ApiVersion);

		private readonly ServerFixture m_server;
		private readonly SermonWriterClient m_client;
		/// <summary>
		/// A fresh client id for each test keeps its upload results and changes apart from other
		/// tests' on the shared server.
		/// </summary>
		private readonly string m_clientId = "c" + Guid.NewGuid().ToString("N");
	}
}
