/*
 * Tests the mapping of sync items to and from their wire DTOs at every API version from 1 to 12,
 * plus validation, Extra handling, export mapping, date converters and content-type versions.
 * Heading and Block build fully populated items. Resend and Uploaded reduce a DTO to what a client
 * would send back. The rules table lists, per group, a change to a valid DTO and the error prefix
 * that change must produce on upload, download or both. Most tests start from a current-version
 * download of the fixtures, so every field is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Libronix.Utility.Json;
using Lorvinix.SermonWriterApi.Client.Sync.Dtos;
using Lorvinix.Sync.V3;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Lorvinix.SermonWriterApi.Client.Tests
{
	public sealed class SyncItemUtilityTests
	{
		/// <summary>
		/// Supplies each version from 1 through 12 as a theory case; 12 is also c_current.
		/// </summary>
		public static IEnumerable<object[]> Versions => Enumerable.Range(1, 12).Select(x => new object[] { x });

		[Theory, MemberData(nameof(Versions))]
		public void EveryUploadedValueSurvivesDownloadAndUpload(int version)
		{
			// At each version, an item taken down and sent back up must upload exactly like the
			// original. This means fields that an older version carries only in Extra are still
			// restored.
			foreach(var item in new SyncItem[] { Heading(), Block() })
				Assert.Equal(Uploaded(item), Uploaded(Resend(item.MapForDownload(version)).MapForUpload(version)));
		}

		[Fact]
		public void UploadMapsBackAtCurrentVersion()
		{
			// The paired numbers are the expected counts of leaf JSON values in each fixture's
			// upload.
			foreach(var (item, values) in new (SyncItem, int)[] { (Heading(), 41), (Block(), 53) })
			{
				Assert.Empty(Errors(item.MapForUpload(c_current), true)); // a heading that came down with a group id goes back up
				Assert.Equal(values, JToken.Parse(Uploaded(item)).SelectTokens("$..*").OfType<JValue>().Count()); // none lost to a null
				// Uploading a re-sent upload must reproduce it, so applying the upload mapping
				// twice changes nothing.
				Assert.Equal(Uploaded(item), Uploaded(Resend(item.MapForUpload(c_current)).MapForUpload(c_current)));
			}
		}

		// At the version the field is in Extra, not in its place; one version later it is back.
		[Theory]
		[InlineData(1, "heading.occasions")]
		[InlineData(7, "heading.occasions[1].service")]
		[InlineData(2, "heading.slideGroup.media.data.fields[1].valueType", "mediaData.fields[1].valueType")]
		[InlineData(4, "heading.autoPublish")]
		[InlineData(6, "heading.notebookId")]
		[InlineData(7, "heading.isTemplate")]
		[InlineData(8, "heading.lectionaryInfo")]
		[InlineData(2, "block.slideGroups[0].media.data.fields[1].valueType", "mediaData[0].fields[1].valueType")]
		[InlineData(3, "block.passage.options", "passageOptions")]
		[InlineData(11, "block.editablePassage")]
		[InlineData(11, "block.editableClipping")]
		public void OlderVersionsGetMovedFieldsInExtra(int version, string moved, string inExtra = null)
		{
			// A path starting with 'h' picks the heading fixture; any other path picks the block.
			JToken Down(int v) => JsonUtility.ToJToken((moved[0] == 'h' ? (SyncItem) Heading() : Block()).MapForDownload(v));
			Assert.Null(Down(version).SelectToken(moved));
			// Unless a separate Extra path is given, the field sits in Extra under its path minus
			// the leading part name. For example, "heading.autoPublish" at version 4 must be found
			// at "extra.autoPublish".
			Assert.NotNull(Down(version).SelectToken("extra." + (inExtra ?? moved.Split('.', 2)[1])));
			Assert.NotNull(Down(version + 1).SelectToken(moved));
		}

		[Theory]
		[InlineData("Grace\r\nand peace", true)]
		[InlineData("Grace and peace", false)]
		public void RichTextMediaFieldReturnsIfTextIsUnchanged(string sent, bool restored)
		{
			// Field 0 is left empty. Only field 1 is checked against the matching field of
			// MediaData, which is rich text.
			var data = JObject.Parse("{\"fields\":[{},{\"value\":" + JsonConvert.ToString(sent) + "}]}");
			// "Grace\r\nand peace" is the plain text of c_richText with its two paragraphs joined
			// by CRLF, so the rich text and its valueType are restored. Any other text, such as a
			// space in place of the CRLF, stays plain with no valueType.
			SyncItemUtility.ConvertMediaDataFieldsToRichText(data, MediaData());
			var field = data["fields"][1];
			Assert.Equal((restored ? c_richText : sent, restored ? "richText" : null), ((string) field["value"], (string) field["valueType"]));
		}

		/// <summary>
		/// The fixture's exports are proclaim p1 with mapping mp, local l1 with mapping ml, and an
		/// added local l2 with none. At 5, the full list has only locals without mappings, p1 comes
		/// separately with its mapping, and l1's mapping comes in a local list with an empty kind.
		/// At 10, the full list includes p1 but still no mappings, and only local mappings come
		/// separately. At 11, the full list carries every mapping and both separate lists are null.
		/// </summary>
		[Theory]
		[InlineData(5, "local:l1:,local:l2:", "proclaim:p1:mp", ":l1:ml")]
		[InlineData(10, "proclaim:p1:,local:l1:,local:l2:", "-", ":l1:ml")]
		[InlineData(11, "proclaim:p1:mp,local:l1:ml,local:l2:", "-", "-")]
		public void ExportsComeDownByVersion(int version, string exports, string proclaims, string locals)
		{
			var (all, proclaim, local) = SyncItemUtility.MapExportsForDownload(
				Exports().Append(new ExportInfo(SermonWriterExportKind.Local, "l2", s_date, null)).ToList(), version);
			// A missing list prints as "-", so null can be told apart from an empty list.
			string Text(IEnumerable<ExportInfoDto> x) => x is null ? "-" : string.Join(",", x.Select(e => e.Kind + ":" + e.Id + ":" + e.ProclaimServiceItemMapping));
			Assert.Equal((exports, proclaims, locals), (Text(all), Text(proclaim), Text(local)));
		}

		[Fact]
		public void InvalidDtoComesDownAsInvalidSyncItem()
		{
			// An empty title and a negative epoch make the downloaded DTO invalid on two counts.
			var dto = Heading().MapForDownload(c_current);
			(dto.Heading.Title, dto.Epoch) = ("", -1);
			// Download mapping does not throw here; it returns an InvalidSyncItem with the errors
			// in order and the DTO's id, version, epoch and modified date. Upload mapping of the
			// same DTO throws instead.
			var item = Assert.IsType<InvalidSyncItem>(dto.MapForDownload(c_current));
			Assert.Equal(new[] { "Epoch must not be negative.", "Heading: Title must be set." }, item.ValidationErrors);
			Assert.Equal((dto.Id, dto.Version, dto.Epoch, dto.ModifiedDate), (item.RenderedSyncId, item.Version, item.Epoch, item.ModifiedDate));
			Assert.Throws<ArgumentException>(() => dto.MapForUpload(c_current));
		}

		[Theory]
		[InlineData("title"), InlineData("lengths"), InlineData("ids"), InlineData("upload"), InlineData("download"), InlineData("kind"), InlineData("tombstone"), InlineData("json")]
		public void ValidationRules(string group)
		{
			foreach(var (isBlock, change, error, when) in s_rules[group])
			{
				// When is a bitmask: c_up (1) selects the upload check, c_down (2) selects the
				// download check, and c_both (3) runs the rule both ways.
				foreach(var isUpload in new[] { true, false }.Where(x => (when & (x ? c_up : c_down)) != 0))
				{
					var dto = (isBlock ? (SyncItem) Block() : Heading()).MapForDownload(c_current);
					// Upload checks need the DTO as a client would send it, so the server-only
					// fields are cleared first.
					dto = isUpload ? Resend(dto) : dto;
					// The unchanged fixture must pass, so any error that appears afterwards comes
					// from the change alone.
					Assert.Empty(Errors(dto, isUpload));
					change(dto);
					var errors = Errors(dto, isUpload);
					// A null expected error means the change must leave the DTO valid. Otherwise,
					// some reported error must start with the expected text, compared ordinally.
					Assert.True(error is null ? errors.Count == 0 : errors.Any(x => x.StartsWith(error, StringComparison.Ordinal)),
						$"{isUpload}: {error} <> {string.Join(" | ", errors)}");
				}
			}
		}

		[Fact]
		public void ExtraJson()
		{
			// An extra DTO with nothing set converts to null, not to an empty object.
			Assert.Null(SyncItemUtility.ConvertExtraDtoToJObject(new DocumentHeadingExtraDto()));
			// Reading a block extra rejects unknown properties, and a JSON null reads as a null
			// DTO.
			Assert.Throws<JsonSerializationException>(() => JsonUtility.FromJToken<BlockExtraDto>(JObject.Parse("{\"future\":1}"), new JsonInputSettings()));
			Assert.Null(JsonUtility.FromJToken<BlockExtraDto>(JValue.CreateNull(), new JsonInputSettings()));
		}

		[Fact]
		public void DateConverters()
		{
			// Occasion dates are written as a date only, so the 13 added hours are dropped and the
			// value reads back as midnight.
			Assert.Equal("{\"date\":\"2024-03-02\"}", JsonUtility.ToJson(new OccasionInfoDto { Date = s_date.AddHours(13) }));
			Assert.Equal(s_date, JsonUtility.FromJson<OccasionInfoDto>("{\"date\":\"2024-03-02\"}").Date);

			// 29226 seconds is 8 h 7 min 6 s, which the auto-publish date writes as a UTC
			// timestamp ending in Z.
			var dto = new AutoPublishDto { Date = s_date.AddSeconds(29226) };
			Assert.StartsWith("{\"date\":\"2024-03-02T08:07:06Z\"", JsonUtility.ToJson(dto));
			// A date of Local kind cannot be written and throws. A date-only string reads back as
			// UTC midnight.
			dto.Date = DateTime.SpecifyKind(dto.Date, DateTimeKind.Local);
			Assert.Throws<InvalidOperationException>(() => JsonUtility.ToJson(dto));
			var date = JsonUtility.FromJson<AutoPublishDto>("{\"date\":\"2024-03-02\"}").Date;
			Assert.Equal((s_date, DateTimeKind.Utc), (date, date.Kind));
		}

		[Fact]
		public void ContentTypesMapToApiVersions()
		{
			// Every identifier of a content type maps to that type's API version; an unrelated
			// content type maps to version 1.
			foreach(var type in SyncContentType.All)
				Assert.All(new[] { type.ServerId, type.Down, type.Up, type.DocumentHeading, type.Block }, x => Assert.Equal(type.ApiVersion, SyncContentType.MapToApiVersion(x)));
			Assert.Equal(1, SyncContentType.MapToApiVersion("text/plain"));
		}

		// What a client sends back up: the JSON it got, less what only the server sets.
		static SyncItemDto Resend(SyncItemDto dto)
		{
			// A JSON round trip copies the DTO, so clearing fields below leaves the caller's
			// object as it was.
			dto = WireCopy(dto);
			// Epoch, GroupId, ExternalId and Exports are exactly the fields the "upload" rules
			// forbid on a sync up.
			dto.Epoch = null;
			if(dto.Heading != null)
				(dto.Heading.GroupId, dto.Heading.ExternalId, dto.Heading.Exports) = (null, null, null);
			return dto;
		}
		static SyncItemDto WireCopy(SyncItemDto dto) => JsonUtility.FromJson<SyncItemDto>(JsonUtility.ToJson(dto));

		// An upload, less exports that old clients get in Extra and send back: each download resets them.
		static string Uploaded(SyncItem item)
		{
			var dto = Resend(item.MapForUpload(c_current));
			dto.Extra?.Remove("exports");
			dto.Extra?.Remove("proclaimServiceItemMappings");
			// An Extra left empty by the removals becomes null, so it compares equal to an upload
			// that never had one.
			dto.Extra = dto.Extra?.Count == 0 ? null : dto.Extra;
			return JsonUtility.ToJson(dto);
		}

		static List<string> Errors(SyncItemDto dto, bool isUpload) =>
			(isUpload ? SyncItemUtility.GetValidationErrorsForUpload(dto) : SyncItemUtility.GetValidationErrorsForDownload(dto)).ToList();

		/// <summary>
		/// Field 0 is plain text. Field 1 holds c_richText marked with valueType richText, the case
		/// the media-field conversion restores.
		/// </summary>
		static JObject MediaData() => JObject.Parse("{\"fields\":[{\"value\":\"Plain\"},{\"value\":" + JsonConvert.ToString(c_richText) + ",\"valueType\":\"richText\"}]}");
		static ResourceInfo Resource() => new ResourceInfo("LLS:ESV", "2024", "English Standard Version", "ESV");
		static ExportInfo[] Exports() => new[] { new ExportInfo(SermonWriterExportKind.Proclaim, "p1", s_date, "mp"), new ExportInfo(SermonWriterExportKind.Local, "l1", s_date, "ml") };

		/// <summary>
		/// Every optional field is set, so the mapping at each version has something to move, drop
		/// or restore.
		/// </summary>
		static DocumentHeadingSyncItem Heading() => new DocumentHeadingSyncItem(SyncId.Parse("d1/heading"), false, 3, 2, s_modified,
			"Grace", 7, new Guid(1, 2, 3, new byte[8]), new AuthorInfo("Ann", 4), new ChurchInfo("Church", 9), "Gifts",
			s_date, new DocumentTagsInfo(new[] { "ref" }, new[] { "topic" }), new[] { "youth" }, "notes", "about",
			new HeadingSlideGroupInfo(new MediaInfo("m1", "image", MediaData()), true), new string('a', 32), true,
			new LectionaryInfo("LLS:RCL", "Jn 3:16", "4th", "Lent", "B"), Exports(),
			new[] { new OccasionInfo(s_date, "Hall", "9am"), new OccasionInfo(s_date, "Chapel", "11am") },
			new AutoPublishInfo(s_date.AddHours(8), 4, "Ann", true), "en-US", 2, null);

		static BlockSyncItem Block() => new BlockSyncItem(SyncId.Parse("d1/blocks/b1"), false, 5, 2, s_modified,
			"illustration", true, true, true, 2, "content", "quote", new Passage(Resource(), "Jn 3:16", new PassageOptions("plain", true, false, true)),
			new Clipping(Resource(), "tr1", "p1", "clip"), new EditablePassage(Resource(), "Jn 3:17", true, "g1", true),
			new EditableClipping(Resource(), "tr2", "p2", "clip2", false, "g2"), 9,
			new[] { new SlideGroupInfo(new MediaInfo("m2", "slide", MediaData()), new[] { "b2" }, true) }, 2, null);
		/// <summary>
		/// One character past the given maximum, for the length rules; Over(490) gives a
		/// 491-character string.
		/// </summary>
		static string Over(int max) => new string('a', max + 1);

		/// <summary>
		/// H and B prefix the expected error with the part name, as the validators report it, and
		/// default to download-only checks.
		/// </summary>
		static Rule H(Action<DocumentHeadingDto> f, string error, int when = c_down) => new Rule(false, x => f(x.Heading), error is null ? null : "Heading: " + error, when);
		static Rule B(Action<BlockDto> f, string error, int when = c_down) => new Rule(true, x => f(x.Block), error is null ? null : "Block: " + error, when);
		static Rule I(bool isBlock, Action<SyncItemDto> f, string error, int when = c_down) => new Rule(isBlock, f, error, when);
		record Rule(bool IsBlock, Action<SyncItemDto> Change, string Error, int When);

		/// <summary>
		/// Each group is one theory case. A null error marks an allowed change. In "kind", a block
		/// with neither passage nor clipping is valid. In "tombstone", a heading removed with
		/// isDeleted set is a valid deletion. In "json", an unknown Extra key passes while a known
		/// key with the wrong type fails.
		/// </summary>
		static readonly Dictionary<string, Rule[]> s_rules = new()
		{
			["title"] = new[]
			{
				H(x => x.Title = null, "Title must be set.", c_both),
				H(x => x.Title = Over(490), "Title must not be longer than 490 characters."),
				H(x => x.Author.Name = "", "Author: Name must be set."),
				H(x => x.Church.Title = "", "Church: Title must be set."),
			},
			["lengths"] = new[]
			{
				H(x => x.Series = Over(500), "Series" + c_longer + " 500"),
				H(x => x.Author.Name = Over(100), "Author: Name" + c_longer + " 100"),
				H(x => x.NotebookId = Over(32), "NotebookId" + c_longer + " 32"),
				B(x => x.Style = Over(BlockSyncItem.MaxStyleLength), "Style" + c_longer),
				B(x => x.Passage.Reference = Over(Passage.MaxReferenceLength), "Passage: Reference" + c_longer),
				B(x => x.Clipping.TextRange = Over(Clipping.MaxTextRangeLength), "Clipping: TextRange" + c_longer),
			},
			["ids"] = new[]
			{
				I(false, x => x.Id = "d1/heading/x", "Sync ID must be in a valid format."),
				I(false, x => x.Id = "d1/blocks/b1", "Sync item content must not be empty for a non-deleted block."),
				I(true, x => x.Id = "d1/heading", "Sync item content must not be empty for a non-deleted heading."),
				I(false, x => x.Version = null, "Version must not be null for headings.", c_both),
				I(true, x => x.Version = -1, "Version must not be negative."),
				H(x => x.NotebookId = x.NotebookId.ToUpperInvariant(), "NotebookId must be null or a valid", c_both),
			},
			["upload"] = new[]
			{
				I(true, x => x.Epoch = 1, "Epoch must not be set on a sync up.", c_up),
				H(x => x.GroupId = 7, "GroupId must not be set during a sync up.", c_up),
				H(x => x.ExternalId = new string('e', 32), "ExternalId must not be set during a sync up.", c_up),
				H(x => x.Exports = Array.AsReadOnly(new ExportInfoDto[0]), "Exports must not be set during a sync up.", c_up),
			},
			["download"] = new[]
			{
				I(false, x => x.Block = new BlockDto { Kind = "normal" }, "At most one of heading and block"),
				I(true, x => x.Epoch = -1, "Epoch must not be negative."),
				H(x => x.GroupId = -1, "GroupId must not be non-negative."),
				H(x => x.ExternalId = null, "ExternalId must be a valid"),
				H(x => x.Exports = Array.AsReadOnly(new[] { new ExportInfoDto { Kind = "fax" } }), "Exports must contain valid kinds."),
			},
			["kind"] = new[]
			{
				B(x => x.Kind = null, "Kind must be set."),
				B(x => x.Kind = "aside", "Kind must be a valid block kind."),
				B(x => (x.Kind, x.Clipping) = ("clipping", null), "Clipping must be set if the block kind is 'clipping'"),
				B(x => (x.Kind, x.Passage) = ("passage", null), "Passage must be set if the block kind is 'passage'"),
				B(x => (x.Passage, x.Clipping) = (null, null), null),
				B(x => x.Clipping.Resource = null, "Clipping: Resource must be set."),
				B(x => x.Clipping.TextRange = " ", "Clipping: TextRange must be set."),
				B(x => x.Passage.Resource.Id = " ", "Passage: Resource: Id must be set."),
				B(x => x.EditablePassage.GroupId = "", "EditablePassage: EditablePassage must include a GroupId"),
				B(x => x.EditableClipping.GroupId = null, "EditableClipping: EditableClipping must include a GroupId"),
			},
			["tombstone"] = new[]
			{
				I(false, x => (x.Heading, x.IsDeleted) = (null, true), null),
				I(true, x => (x.Block, x.IsDeleted) = (null, true), "Either heading or block", c_up),
				I(false, x => x.Heading = null, "isDeleted must be true on a tombstone."),
				I(false, x => x.IsDeleted = true, null, c_both),
			},
			["json"] = new[]
			{
				H(x => x.AutoPublish.Date = DateTime.SpecifyKind(x.AutoPublish.Date, DateTimeKind.Local), "AutoPublish: Date must be of type"),
				I(true, x => x.Extra = JObject.Parse("{\"future\":1}"), null, c_both),
				I(false, x => x.Extra = JObject.Parse("{\"isTemplate\":\"maybe\"}"), "ExtraDto could not be"),
			},
		};

		/// <summary>
		/// c_up and c_down are separate bits and c_both is their union; c_current is the newest
		/// version in Versions.
		/// </summary>
		const int c_up = 1, c_down = 2, c_both = 3, c_current = 12;
		const string c_longer = " must not be longer than";
		const string c_richText = "<RichText><Paragraph><Run Text=\"Grace\"/></Paragraph><Paragraph><Run>and peace</Run></Paragraph></RichText>";
		static readonly DateTimeOffset s_modified = new DateTimeOffset(2024, 3, 1, 12, 0, 0, TimeSpan.Zero);
		/// <summary>
		/// The UTC kind matters, because the auto-publish converter rejects Local dates.
		/// </summary>
		static readonly DateTime s_date = new DateTime(2024, 3, 2, 0, 0, 0, DateTimeKind.Utc);
	}
}
