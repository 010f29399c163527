/*
 * Converts sermon sync items between logic-side objects (heading, block and tombstone items) and
 * the wire DTO form, in both directions. It also checks DTOs before they become logic objects. The
 * public entry points map null to null, and the DTO-to-logic ones validate first; then they hand
 * off to the private Map overloads, which dispatch on the item kind and build nested parts through
 * small paired Map helpers. When a client speaks an API version below
 * SyncContentType.Current.ApiVersion, fields newer than that version travel inside the Extra JSON
 * object. The logic-to-DTO download path packs them in, and the DTO-to-logic upload path unpacks
 * them, so the version thresholds in the two Map overloads must stay mirrored. Validation is lazy:
 * the GetValidationErrors iterators call one another and prefix nested messages with the name of
 * the part.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Libronix.RichText;
using Libronix.RichText.Conversions;
using Libronix.Utility;
using Libronix.Utility.Json;
using Lorvinix.Sync.V3;
using Lorvinix.SermonWriterApi.Client.Sync.Dtos;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

// ReSharper disable once CheckNamespace

namespace Lorvinix.SermonWriterApi.Client
{
	/// <summary>
	/// Provides logic for converting sync items between raw DTO format (strings, dates, etc.) and 
	/// logic-oriented format.
	/// </summary>
	public static class SyncItemUtility
	{
		/// <summary>
		/// Gets a read-only collection of validation errors, if any, for syncs up. Returns an empty 
		/// collection if the sync item is valid; otherwise, returns a collection of all validation 
		/// errors.
		/// </summary>
		/// <param name="syncItem">The sync item to be validated. May not be <see langword="null"/>.</param>
		/// <returns>A read-only collection of validation errors.</returns>
		public static IEnumerable<string> GetValidationErrorsForUpload(SyncItemDto syncItem)
			=> GetValidationErrors(syncItem, isUpload: true);

		/// <summary>
		/// Gets a read-only collection of validation errors, if any, for syncs down. Returns an empty
		/// collection if the sync item is valid; otherwise, returns a collection of all validation
		/// errors.
		/// </summary>
		/// <param name="syncItem">The sync item to be validated. May not be <see langword="null"/>.</param>
		/// <returns>A read-only collection of validation errors.</returns>
		public static IEnumerable<string> GetValidationErrorsForDownload(SyncItemDto syncItem)
			=> GetValidationErrors(syncItem, isUpload: false);

		/// <summary>
		/// Converts the sync item to the DTO format suitable for upload. Converts
		/// <see langword="null"/> to <see langword="null"/>.
		/// </summary>
		/// <param name="syncItem">The sync item to convert. May be <see langword="null"/>.</param>
		/// <param name="apiVersion">The Sermon Writer API version.</param>
		/// <returns>A <see cref="SyncItemDto"/> representing the sync item for upload.</returns>
		public static SyncItemDto MapForUpload(this SyncItem syncItem, int apiVersion)
		{
			// Null input yields null; anything else goes to the logic-to-DTO Map with isUpload
			// set, which drops Epoch, GroupId, ExternalId and all exports from the result.
			if(!(syncItem is null))
				return Map(syncItem, apiVersion, isUpload: true);
			return null;
		}

		/// <summary>
		/// Converts the sync item to the DTO format suitable for download. Converts
		/// <see langword="null"/> to <see langword="null"/>.
		/// </summary>
		/// <param name="syncItem">The sync item to convert. May be <see langword="null"/>.</param>
		/// <param name="apiVersion">The Sermon Writer API version.</param>
		/// <returns>A <see cref="SyncItemDto"/> representing the sync item for download.</returns>
		public static SyncItemDto MapForDownload(this SyncItem syncItem, int apiVersion)
		{
			// The download form keeps Epoch, GroupId, ExternalId and exports. For older apiVersion
			// values it moves newer fields into Extra.
			if(!(syncItem is null))
				return Map(syncItem, apiVersion, isUpload: false);
			return null;
		}

		/// <summary>
		/// Maps a collection of exports to sync exports, ready for download.
		/// </summary>
		/// <param name="exports">The exports to map.</param>
		/// <param name="apiVersion">The Sermon Writer API version the client is supporting.</param>
		/// <returns>A three part tuple of a collection of sync exports, a collection proclaims, and a
		/// collection of locals respectively.</returns>
		public static (ReadOnlyCollection<ExportInfoDto> exports,
			ReadOnlyCollection<ExportInfoDto> proclaims,
			ReadOnlyCollection<ExportInfoDto> locals)
			MapExportsForDownload(IReadOnlyList<ExportInfo> exports, int apiVersion)
		{
			// Always takes the download branch of MapExports, so the split into proclaims and
			// locals depends only on apiVersion.
			if(!(exports is null))
				return MapExports(exports, apiVersion, isUpload: false);
			// A null input gives three nulls, not three empty collections.
			return (null, null, null);
		}

		/// <summary>
		/// Converts the DTO-oriented sync item to the logic-oriented format suitable for upload.
		/// Converts <see langword="null"/> to <see langword="null"/>.
		/// </summary>
		/// <param name="syncItem">The sync item to convert. May be <see langword="null"/>.</param>
		/// <param name="apiVersion">The Sermon Writer API version.</param>
		/// <returns>A <see cref="SyncItem"/> representing the sync item for upload.</returns>
		/// <exception cref="ArgumentException"><paramref name="syncItem"/> is not a valid sync item
		/// ready for upload.</exception>
		public static SermonWriterSyncItem MapForUpload(this SyncItemDto syncItem, int apiVersion)
		{
			if(syncItem is null)
				return null;

			// The lazy error sequence is collected once, so the count check and the joined message
			// come from the same run of the validators.
			var validationErrors = GetValidationErrorsForUpload(syncItem).ToReadOnlyCollection();
			if(validationErrors.Count != 0)
			{
				// Every error is joined with single spaces into one message. Uploads are rejected
				// outright, while the download overload below wraps bad input instead.
				throw new ArgumentException(
					StringUtility.FormatInvariant("syncItem must be a valid sync item. {0}",
						StringUtility.Join(validationErrors, " ")),
					nameof(syncItem));
			}

			return Map(syncItem, apiVersion, isUpload: true);
		}

		/// <summary>
		/// Converts the DTO-oriented sync item to the logic-oriented format suitable for download.
		/// Converts <see langword="null"/> to <see langword="null"/>.
		/// </summary>
		/// <param name="syncItem">The sync item to convert. May be <see langword="null"/>.</param>
		/// <param name="apiVersion">The Sermon Writer API version.</param>
		/// <returns>A <see cref="SyncItem"/> representing the sync item for download.</returns>
		public static SyncItem MapForDownload(this SyncItemDto syncItem, int apiVersion)
		{
			if(syncItem is null)
				return null;

			var validationErrors = GetValidationErrorsForDownload(syncItem).ToReadOnlyCollection();
			if(validationErrors.Any())
			{
				// An invalid download does not throw. It becomes an InvalidSyncItem that carries
				// the raw Id string, the errors and the envelope fields, so the errors travel with
				// the item instead of stopping the batch.
				return new InvalidSyncItem(
					syncItem.Id,
					validationErrors,
					syncItem.IsDeleted,
					syncItem.Version,
					syncItem.Epoch,
					syncItem.ModifiedDate);
			}

			return Map(syncItem, apiVersion, isUpload: false);
		}

		/// <summary>
		/// Serializes an extra DTO into a JObject. An object that comes out with no properties
		/// yields null, so Extra is left unset instead of being sent as an empty object. The cast
		/// assumes the DTO serializes to a JSON object.
		/// </summary>
		public static JObject ConvertExtraDtoToJObject<T>(T extra)
			where T : class
		{
			var jObject = (JObject)JsonUtility.ToJToken(extra);

			if(jObject.Count == 0)
				return null;

			return jObject;
		}

		/// <summary>
		/// A null JObject gives a fresh default DTO, so callers can assign fields without a null
		/// check. Otherwise the input is read with the shared settings, which ignore unknown
		/// properties.
		/// </summary>
		public static T ConvertExtraJObjectToDto<T>(JObject jObject)
			where T : class, new()
		{
			if(jObject is null)
				return new T();

			return JsonUtility.FromJToken<T>(jObject, s_jsonInputSettings);
		}

		/// <summary>
		/// Restores rich text that was flattened for older clients. Each field in extraMediaData
		/// marked as richText is looked up at the same JSON path in mediaData. If the plain value
		/// there still equals the plain-text rendering of the saved rich-text XML, the XML and the
		/// richText marker are put back. If the user edited the plain text, the values differ, and
		/// the edit is kept as plain text.
		/// </summary>
		public static void ConvertMediaDataFieldsToRichText(JObject mediaData, JObject extraMediaData)
		{
			// EmptyIfNull lets a media object with no fields array pass through with nothing to
			// do.
			foreach(var field in extraMediaData["fields"].EmptyIfNull().Where(x => x.Value<string>("valueType") == "richText"))
			{
				// field.Path is relative to extraMediaData, for example fields[2], so fields are
				// matched by array position. Both objects need the same field order.
				var matchingField = mediaData.SelectToken(field.Path);

				// Carriage returns are removed on both sides, so text that differs only in line
				// endings (for example "a\r\nb" and "a\nb") still counts as unchanged.
				var serverValue = matchingField?.Value<string>("value")?.Replace("\r", "");
				var clientValue = RichTextToPlainText
					.Convert(RichTextSerializer.Default.ReadRichTextFromXml(field.Value<string>("value"),
						RichTextUnsupportedReadBehavior.ReadAsPlainText))
					?.Replace("\r", "");

				// The values are equal only when the plain text came back exactly as it was sent.
				if (serverValue == clientValue)
				{
					matchingField["value"] = field.Value<string>("value");
					matchingField["valueType"] = "richText";
				}
			}
		}

		/// <summary>
		/// Copies Date, Venue and Service. The reverse mapping below also marks the date as UTC.
		/// </summary>
		public static OccasionInfoDto MapOccasionInfo(OccasionInfo occasion)
		{
			if(occasion is null)
				return null;

			return new OccasionInfoDto
			{
				Date = occasion.Date,
				Venue = occasion.Venue,
				Service = occasion.Service,
			};
		}

		/// <summary>
		/// The arguments are positional, and VerseNumbers comes before SectionHeadings here, so a
		/// change to the PassageOptions constructor order must be reflected here.
		/// </summary>
		public static PassageOptions MapPassageOptions(PassageOptionsDto options)
		{
			if(options is null)
				return null;

			return new PassageOptions(
				options.StyleName,
				options.VerseNumbers,
				options.SectionHeadings,
				options.WordsOfChristInRed);
		}

		/// <summary>
		/// Validates the envelope of a sync item, then its heading or block, then its Extra
		/// payload. Messages are yielded lazily and in that order.
		/// </summary>
		private static IEnumerable<string> GetValidationErrors(SyncItemDto syncItem, bool isUpload)
		{
			// Because this is an iterator, the ArgumentNullException is raised when the result is
			// first enumerated, not when the method is called.
			if(syncItem is null)
				throw new ArgumentNullException(nameof(syncItem));

			// TryParse yields null for a malformed ID. The kind-specific content checks below run
			// only when the ID parsed and the item is not deleted.
			var parsedId = SyncId.TryParse(syncItem.Id);
			if(parsedId != null && !syncItem.IsDeleted)
			{
				// The ID kind must agree with the part that is present. A heading ID with no
				// Heading is rejected, and so is a block ID with no Block.
				if(parsedId.Kind == SyncItemKind.DocumentHeading && syncItem.Heading is null)
					yield return "Sync item content must not be empty for a non-deleted heading.";

				if(parsedId.Kind == SyncItemKind.Block && syncItem.Block is null)
					yield return "Sync item content must not be empty for a non-deleted block.";
			}

			if(parsedId is null)
				yield return "Sync ID must be in a valid format.";

			// A heading must carry a version. For blocks and tombstones the version may be null,
			// but any version that is given must not be negative.
			if(syncItem.Heading != null && syncItem.Version is null)
				yield return "Version must not be null for headings.";

			if(syncItem.Version != null && syncItem.Version < 0)
				yield return "Version must not be negative.";

			// The two parts go into one object array, so the count of non-null entries tells
			// whether this is a heading or block (1), a tombstone (0) or a conflict (2).
			var components = new[] { syncItem.Heading, (object)syncItem.Block }.CreateReadOnlyCollection();

			if(isUpload)
			{
				// An upload must carry exactly one part, so a tombstone with neither part fails
				// here, even when IsDeleted is true. Epoch is assigned downstream and must be
				// absent on upload.
				if(components.WhereNotNull().Count() != 1)
					yield return "Either heading or block must be set on a sync up.";

				if(syncItem.Epoch != null)
					yield return "Epoch must not be set on a sync up.";
			}
			else
			{
				// A download may carry no part (a tombstone) but never both parts.
				if(components.WhereNotNull().Count() > 1)
					yield return "At most one of heading and block must be set on a sync down.";

				if(syncItem.Epoch != null && syncItem.Epoch < 0)
					yield return "Epoch must not be negative.";
			}

			// When no part is set the item is a tombstone, and a tombstone must be marked deleted.
			// For example, a download with both parts null and IsDeleted false yields only this
			// message.
			if(!components.WhereNotNull().Any() && !syncItem.IsDeleted)
				yield return "isDeleted must be true on a tombstone.";

			// Nested messages get a prefix, for example "Heading: Title must be set.". Only the
			// heading check depends on direction; the block overload takes no isUpload.
			foreach(var x in GetValidationErrors(syncItem.Heading, isUpload).Select(x => StringUtility.FormatInvariant("Heading: {0}", x))
				.Concat(GetValidationErrors(syncItem.Block).Select(x => StringUtility.FormatInvariant("Block: {0}", x))))
			{
				yield return x;
			}

			// The exception is captured and yielded after the try block because C# does not allow
			// yield return inside a try that has a catch clause.
			JsonSerializationException extraException = null;
			try
			{
				// Extra is deserialized into the DTO type of whichever part is present, and the
				// result is discarded. This is only a shape check. Tombstones' Extra is not
				// checked.
				if(syncItem.Heading != null)
				{
					JsonUtility.FromJToken<DocumentHeadingExtraDto>(syncItem.Extra, s_jsonInputSettings);
				}
				else if(syncItem.Block != null)
				{
					JsonUtility.FromJToken<BlockExtraDto>(syncItem.Extra, s_jsonInputSettings);
				}
			}
			catch(JsonSerializationException e)
			{
				extraException = e;
			}

			if(extraException != null)
				yield return StringUtility.FormatInvariant("ExtraDto could not be deserialized. Message: {0}", extraException.Message);
		}

		/// <summary>
		/// Builds the wire DTO from a logic item by testing its runtime type: heading, then block,
		/// then tombstone. Any other type throws.
		/// </summary>
		private static SyncItemDto Map(SyncItem syncItem, int apiVersion, bool isUpload)
		{
			if(syncItem is null)
				throw new ArgumentNullException(nameof(syncItem));

			if(syncItem is DocumentHeadingSyncItem heading)
			{
				// Fields that older API versions keep in Extra are held in locals, so the
				// compatibility block can move them into extraDto and null them out before the DTO
				// is built.
				var occasions = heading.Occasions?.Select(MapOccasionInfo).ToReadOnlyCollection();
				var slideGroup = MapSlideGroup(heading.SlideGroup);
				var autoPublish = MapAutoPublishInfo(heading.AutoPublish);
				var language = heading.Language;
				// The stored extra JSON is the starting point. Fields moved below are added to it,
				// and the properties it already has are kept.
				var extra = syncItem.ExtraPropertiesJson is null ? null : JsonUtility.FromJson<JObject>(syncItem.ExtraPropertiesJson);
				var notebookId = heading.NotebookId;
				var isTemplate = heading.IsTemplate;
				var lectionaryInfo = MapLectionaryInfo(heading.LectionaryInfo);

				// Exports are split once. For the current API version, proclaims and locals stay
				// null and every export stays in the main list.
				var (exports, proclaims, locals) = MapExports(heading.Exports, apiVersion, isUpload);

				// Downgrade for a client older than the current API. Occasions are moved at ≤1 or
				// copied at ≤7, media at ≤2, language and auto-publish at ≤4, notebook at ≤6,
				// template at ≤7 and lectionary at ≤8. For apiVersion 5, notebookId, isTemplate
				// and lectionaryInfo move into Extra, while language and autoPublish stay on the
				// heading. The upload Map overload reverses each threshold.
				if(!isUpload && apiVersion < SyncContentType.Current.ApiVersion)
				{
					var extraDto = ConvertExtraJObjectToDto<DocumentHeadingExtraDto>(extra);

					// Both are assigned for any older version, even when null. Proclaims are
					// filled only at ≤5, and locals only at ≤10 when some local export has a
					// mapping.
					extraDto.Exports = proclaims;
					extraDto.ProclaimServiceItemMappings = locals;

					// Versions 0 and 1 receive occasions only through Extra.
					if(apiVersion <= 1)
					{
						extraDto.Occasions = occasions;
						occasions = null;
					}
					else if(apiVersion <= 7)
					{
						// Versions 2 to 7 get the full occasions in Extra, while the heading keeps
						// copies without Service. On upload, Service is merged back by matching
						// Date and Venue.
						extraDto.Occasions = occasions;
						occasions = occasions?.Select(x => new OccasionInfoDto
						{
							Date = x.Date,
							Venue = x.Venue
						}).ToReadOnlyCollection();
					}

					if(apiVersion <= 2 && slideGroup != null)
					{
						// The rich-text media data is copied into Extra before the slide group's
						// own data is flattened in place to plain text. Without the copy, the
						// saved version would be flattened as well.
						extraDto.MediaData = new JObject(slideGroup.Media.Data);
						ConvertMediaFieldsToPlainText(slideGroup.Media.Data["fields"].EmptyIfNull());
					}

					if(apiVersion <= 4)
					{
						extraDto.Language = language;
						language = null;

						extraDto.AutoPublish = autoPublish;
						autoPublish = null;
					}

					if(apiVersion <= 6)
					{
						extraDto.NotebookId = notebookId;
						notebookId = null;
					}

					if(apiVersion <= 7)
					{
						extraDto.IsTemplate = isTemplate;
						isTemplate = null;
					}

					if(apiVersion <= 8)
					{
						extraDto.LectionaryInfo = lectionaryInfo;
						lectionaryInfo = null;
					}

					// Rebuilt after every move. If nothing ends up in it, Extra becomes null.
					extra = ConvertExtraDtoToJObject(extraDto);
				}

				// Upload DTOs leave out Epoch, GroupId and ExternalId. ExternalId is written in
				// the lower, no-dash GUID form that download validation expects.
				return new SyncItemDto
				{
					Id = heading.RenderedSyncId,
					IsDeleted = heading.IsDeleted,
					Version = heading.Version,
					Epoch = isUpload ? null : heading.Epoch,
					ModifiedDate = heading.ModifiedDate,
					Heading = new DocumentHeadingDto
					{
						Title = heading.Title,
						GroupId = isUpload ? null : heading.GroupId,
						ExternalId = isUpload ? null : heading.ExternalId?.ToLowerNoDashString(),
						Author = MapAuthor(heading.Author),
						Church = MapChurch(heading.Church),
						Series = heading.Series,
						Date = heading.Date,
						Tags = MapTags(heading.Tags),
						Audience = heading.Audience,
						Notes = heading.Notes,
						Description = heading.Description,
						SlideGroup = slideGroup,
						NotebookId = notebookId,
						IsTemplate = isTemplate,
						LectionaryInfo = lectionaryInfo,
						Exports = exports,
						Occasions = occasions,
						AutoPublish = autoPublish,
						Language = language,
						UIVersion = heading.UIVersion,
					},
					Extra = extra,
				};
			}

			if(syncItem is BlockSyncItem block)
			{
				var kind = block.Kind;
				// Slide groups that map to null are dropped, so the DTO list can be shorter than
				// the item's own list.
				var slideGroups = block.SlideGroups?.Select(MapSlideGroup).WhereNotNull().ToReadOnlyCollection();
				var passage = MapPassage(block.Passage);
				var editablePassage = MapEditablePassage(block.EditablePassage);
				var editableClipping = MapEditableClipping(block.EditableClipping);
				var extra = syncItem.ExtraPropertiesJson is null ? null : JsonUtility.FromJson<JObject>(syncItem.ExtraPropertiesJson);

				if(!isUpload && apiVersion < SyncContentType.Current.ApiVersion)
				{
					var extraDto = ConvertExtraJObjectToDto<BlockExtraDto>(extra);

					if(apiVersion <= 1)
					{
						// Versions 0 and 1 receive an illustration block as a normal block, with
						// the real kind kept in Extra. The upload path restores it when Extra
						// still holds the illustration kind.
						if(BlockKindMapper.Map(kind) == BlockKind.Illustration)
						{
							extraDto.Illustration = kind;
							kind = BlockKindMapper.Map(BlockKind.Normal);
						}
					}

					// One media copy is stored per slide group, in list order. The upload path
					// pairs them back by position.
					if(apiVersion <= 2 && slideGroups != null && slideGroups.Any())
					{
						extraDto.MediaData = slideGroups.Select(x => new JObject(x.Media.Data)).ToReadOnlyCollection();

						// The fields of all slide groups are flattened together and converted in
						// place.
						ConvertMediaFieldsToPlainText(slideGroups.Select(x => x.Media.Data["fields"]).WhereNotNull().SelectMany(x => x));
					}

					if(apiVersion <= 3)
					{
						// passage is a fresh DTO from MapPassage, so clearing its Options leaves
						// the logic item's passage alone.
						if(passage?.Options is not null)
						{
							extraDto.PassageOptions = passage.Options;
							passage.Options = null;
						}
					}

					// The check reads the logic-side parts, but MapEditablePassage and
					// MapEditableClipping map null to null, so the result is the same as testing
					// the mapped values.
					if(apiVersion <= 11)
					{
						if(block.EditablePassage is not null)
						{
							extraDto.EditablePassage = editablePassage;
							editablePassage = null;
						}
						if(block.EditableClipping is not null)
						{
							extraDto.EditableClipping = editableClipping;
							editableClipping = null;
						}
					}

					extra = ConvertExtraDtoToJObject(extraDto);
				}

				// NeedsSlides is sent only when true; false becomes null. The upload mapping reads
				// a missing NeedsSlides as false.
				return new SyncItemDto
				{
					Id = block.RenderedSyncId,
					IsDeleted = block.IsDeleted,
					Version = block.Version,
					Epoch = isUpload ? null : block.Epoch,
					ModifiedDate = block.ModifiedDate,
					Block = new BlockDto
					{
						Kind = kind,
						Question = block.Question,
						Handout = block.Handout,
						NeedsSlides = block.NeedsSlides is false ? (bool?)null : true,
						Indent = block.Indent,
						Content = block.Content,
						Style = block.Style,
						Passage = passage,
						Clipping = MapClipping(block.Clipping),
						EditablePassage = editablePassage,
						EditableClipping = editableClipping,
						Rank = block.Rank,
						SlideGroups = slideGroups,
						UIVersion = block.UIVersion,
					},
					Extra = extra,
				};
			}

			// A tombstone DTO has neither Heading nor Block, which is how the DTO mapping and the
			// validation recognize it.
			if(syncItem is TombstoneSyncItem tombstone)
			{
				return new SyncItemDto
				{
					Id = tombstone.RenderedSyncId,
					IsDeleted = tombstone.IsDeleted,
					Version = tombstone.Version,
					Epoch = isUpload ? null : tombstone.Epoch,
					ModifiedDate = tombstone.ModifiedDate,
				};
			}

			throw new InvalidOperationException("syncItem must be a valid type of SyncItem.");
		}

		/// <summary>
		/// Uploads never carry exports, so the upload branch returns three nulls. On download,
		/// apiVersion ≤5 moves Proclaim exports into proclaims and removes them from the main list.
		/// Then apiVersion ≤10 copies each Local export that has a service-item mapping into locals
		/// (Id, Date and mapping only) and strips the mapping from every remaining export. For
		/// example, at version 4, exports [Proclaim A, Local B with mapping, C] give proclaims [A],
		/// locals [B], and exports [B without mapping, C].
		/// </summary>
		private static (ReadOnlyCollection<ExportInfoDto> exports, ReadOnlyCollection<ExportInfoDto> proclaims, ReadOnlyCollection<ExportInfoDto> locals)
			MapExports(IReadOnlyList<ExportInfo> exports, int apiVersion, bool isUpload)
		{
			if(isUpload)
				return (null, null, null);

			// mapped starts as the input and is narrowed step by step. A null input stays null
			// through each conditional call.
			var mapped = exports;
			ReadOnlyCollection<ExportInfoDto> proclaims = null;
			ReadOnlyCollection<ExportInfoDto> locals = null;

			if(apiVersion < SyncContentType.Current.ApiVersion)
			{
				if(apiVersion <= 5)
				{
					proclaims = mapped?.Where(x => x.Kind == SermonWriterExportKind.Proclaim).Select(MapExportInfo).ToReadOnlyCollection();
					mapped = mapped?.Where(x => x.Kind != SermonWriterExportKind.Proclaim).ToReadOnlyCollection();
				}

				if(apiVersion <= 10)
				{
					locals = mapped?.Where(x => x.Kind == SermonWriterExportKind.Local && x.ProclaimServiceItemMapping != null)
						.Select(x => new ExportInfoDto() { Id = x.Id, Date = x.Date, ProclaimServiceItemMapping = x.ProclaimServiceItemMapping })
						.ToReadOnlyCollection()
						.NullIfEmpty();

					mapped = mapped?.Select(x => new ExportInfo(x.Kind, x.Id, x.Date, null)).ToReadOnlyCollection();
				}
			}

			// Null entries are dropped after mapping, so the main list never contains nulls.
			var dtoExports = mapped?.Select(MapExportInfo).WhereNotNull().ToReadOnlyCollection();

			return (dtoExports, proclaims, locals);
		}

		/// <summary>
		/// Flattens rich-text fields in place. Each value holding rich-text XML is replaced by its
		/// plain text, and the valueType property is removed, so the field reads as ordinary plain
		/// text.
		/// </summary>
		private static void ConvertMediaFieldsToPlainText(IEnumerable<JToken> fields)
		{
			foreach(var jObject in fields.Where(x => x.Value<string>("valueType") == "richText").Select(x => x as JObject))
			{
				jObject["value"] = RichTextToPlainText.Convert(RichTextSerializer.Default.ReadRichTextFromXml(jObject.Value<string>("value"), RichTextUnsupportedReadBehavior.ReadAsPlainText));
				jObject.Property("valueType").Remove();
			}
		}

		/// <summary>
		/// Each small mapping helper below maps null to null and copies fields one to one, with the
		/// exceptions noted where they occur.
		/// </summary>
		private static AuthorDto MapAuthor(AuthorInfo author)
		{
			if(author is null)
				return null;

			return new AuthorDto
			{
				Name = author.Name,
				UserId = author.UserId,
			};
		}

		private static AuthorInfo MapAuthor(AuthorDto author)
		{
			if(author is null)
				return null;

			// The AuthorInfo constructor takes Name and then UserId, in that order.
			return new AuthorInfo(author.Name, author.UserId);
		}

		private static ChurchDto MapChurch(ChurchInfo church)
		{
			if(church is null)
				return null;

			return new ChurchDto
			{
				Title = church.Title,
				GroupId = church.GroupId,
			};
		}

		private static ChurchInfo MapChurch(ChurchDto church)
		{
			if(church is null)
				return null;

			return new ChurchInfo(church.Title, church.GroupId);
		}

		private static DocumentTagsDto MapTags(DocumentTagsInfo tags)
		{
			if(tags is null)
				return null;

			return new DocumentTagsDto
			{
				References = tags.ReferenceTags,
				Topics = tags.TopicTags,
			};
		}

		private static DocumentTagsInfo MapTags(DocumentTagsDto tags)
		{
			if(tags is null)
				return null;

			// Reference tags and topic tags map to References and Topics, in that constructor
			// order.
			return new DocumentTagsInfo(tags.References, tags.Topics);
		}

		private static SlideGroupDto MapSlideGroup(SlideGroupInfo slideGroup)
		{
			if(slideGroup is null)
				return null;

			return new SlideGroupDto
			{
				Media = MapMedia(slideGroup.Media),
				AdditionalBlockIds = slideGroup.AdditionalBlockIds,
				UserEdited = slideGroup.UserEdited,
			};
		}

		private static SlideGroupInfo MapSlideGroup(SlideGroupDto slideGroup)
		{
			if(slideGroup is null)
				return null;

			// A missing UserEdited flag on the DTO becomes false.
			return new SlideGroupInfo(MapMedia(slideGroup.Media), slideGroup.AdditionalBlockIds, slideGroup.UserEdited ?? false);
		}

		private static HeadingSlideGroupDto MapSlideGroup(HeadingSlideGroupInfo slideGroup)
		{
			if(slideGroup is null)
				return null;

			return new HeadingSlideGroupDto
			{
				Media = MapMedia(slideGroup.Media),
				UserEdited = slideGroup.UserEdited,
			};
		}

		private static HeadingSlideGroupInfo MapSlideGroup(HeadingSlideGroupDto slideGroup)
		{
			if(slideGroup is null)
				return null;

			// As with block slide groups, a null UserEdited becomes false.
			return new HeadingSlideGroupInfo(MapMedia(slideGroup.Media), slideGroup.UserEdited ?? false);
		}

		private static MediaDto MapMedia(MediaInfo media)
		{
			if(media is null)
				return null;

			// Data is passed through Clone<JObject> instead of being shared by reference. The
			// in-place flattening in the download path works on this mapped data.
			return new MediaDto
			{
				Id = media.Id,
				Kind = media.Kind,
				Data = media.Data.Clone<JObject>(),
			};
		}

		private static MediaInfo MapMedia(MediaDto media)
		{
			if(media is null)
				return null;

			// The reverse direction clones Data in the same way.
			return new MediaInfo(media.Id, media.Kind, media.Data.Clone<JObject>());
		}

		private static PassageDto MapPassage(Passage passage)
		{
			if(passage is null)
				return null;

			return new PassageDto
			{
				Resource = MapResourceInfo(passage.Resource),
				Reference = passage.Reference,
				Options = MapPassageOptions(passage.Options),
			};
		}

		private static Passage MapPassage(PassageDto passage)
		{
			if(passage is null)
				return null;

			// Resource and options are mapped through their own helpers, so null parts stay null.
			return new Passage(MapResourceInfo(passage.Resource), passage.Reference, MapPassageOptions(passage.Options));
		}

		private static PassageOptionsDto MapPassageOptions(PassageOptions options)
		{
			if(options is null)
				return null;

			return new PassageOptionsDto
			{
				StyleName = options.StyleName,
				SectionHeadings = options.SectionHeadings,
				VerseNumbers = options.VerseNumbers,
				WordsOfChristInRed = options.WordsOfChristInRed,
			};
		}

		private static ClippingDto MapClipping(Clipping clipping)
		{
			if(clipping is null)
				return null;

			return new ClippingDto
			{
				Resource = MapResourceInfo(clipping.Resource),
				TextRange = clipping.TextRange,
				Position = clipping.Position,
				Title = clipping.Title,
			};
		}

		private static Clipping MapClipping(ClippingDto clipping)
		{
			if(clipping is null)
				return null;

			// Clipping's constructor takes resource, text range, position and title, in that
			// order.
			return new Clipping(MapResourceInfo(clipping.Resource), clipping.TextRange, clipping.Position, clipping.Title);
		}

		private static EditablePassageDto MapEditablePassage(EditablePassage editablePassage)
		{
			if(editablePassage is null)
				return null;

			return new EditablePassageDto
			{
				Resource = MapResourceInfo(editablePassage.Resource),
				Reference = editablePassage.Reference,
				GroupId = editablePassage.GroupId,
				IsLabelBlock = editablePassage.IsLabelBlock,
				OneVersePerSlide = editablePassage.OneVersePerSlide,
			};
		}

		/// <summary>
		/// This public reverse mapping passes IsLabelBlock before GroupId, which is a different
		/// order from the DTO's properties.
		/// </summary>
		public static EditablePassage MapEditablePassage(EditablePassageDto editablePassage)
		{
			if(editablePassage is null)
				return null;

			return new EditablePassage(MapResourceInfo(editablePassage.Resource), editablePassage.Reference,
				editablePassage.IsLabelBlock, editablePassage.GroupId, editablePassage.OneVersePerSlide);
		}

		private static EditableClippingDto MapEditableClipping(EditableClipping editableClipping)
		{
			if(editableClipping is null)
				return null;

			return new EditableClippingDto
			{
				Resource = MapResourceInfo(editableClipping.Resource),
				TextRange = editableClipping.TextRange,
				Position = editableClipping.Position,
				Title = editableClipping.Title,
				GroupId = editableClipping.GroupId,
				IsLabelBlock = editableClipping.IsLabelBlock,
			};
		}

		public static EditableClipping MapEditableClipping(EditableClippingDto editableClipping)
		{
			if(editableClipping is null)
				return null;

			// As with editable passages, IsLabelBlock comes before GroupId in the constructor.
			return new EditableClipping(MapResourceInfo(editableClipping.Resource),
				editableClipping.TextRange, editableClipping.Position, editableClipping.Title,
				editableClipping.IsLabelBlock, editableClipping.GroupId);
		}

		private static ResourceInfoDto MapResourceInfo(ResourceInfo resourceInfo)
		{
			if(resourceInfo is null)
				return null;

			return new ResourceInfoDto
			{
				Id = resourceInfo.Id,
				Version = resourceInfo.Version,
				Title = resourceInfo.Title,
				AbbreviatedTitle = resourceInfo.AbbreviatedTitle,
			};
		}

		private static ResourceInfo MapResourceInfo(ResourceInfoDto resourceInfo)
		{
			if(resourceInfo is null)
				return null;

			// The constructor takes Id, Version, Title and AbbreviatedTitle, in that order.
			return new ResourceInfo(resourceInfo.Id, resourceInfo.Version, resourceInfo.Title, resourceInfo.AbbreviatedTitle);
		}

		private static ExportInfoDto MapExportInfo(ExportInfo export)
		{
			if(export is null)
				return null;

			return new ExportInfoDto
			{
				Kind = SermonWriterExportKindMapper.Map(export.Kind),
				Id = export.Id,
				Date = export.Date,
				ProclaimServiceItemMapping = export.ProclaimServiceItemMapping,
			};
		}

		private static ExportInfo MapExportInfo(ExportInfoDto export)
		{
			if(export is null)
				return null;

			// The DTO kind is converted back with the same mapper's reverse overload.
			return new ExportInfo(SermonWriterExportKindMapper.Map(export.Kind), export.Id, export.Date, export.ProclaimServiceItemMapping);
		}

		private static OccasionInfo MapOccasionInfo(OccasionInfoDto occasion)
		{
			if(occasion is null)
				return null;

			// SpecifyKind only marks the date as UTC; it does not convert it. For example,
			// 2020-05-01 10:00 stays 10:00 and its Kind becomes Utc.
			return new OccasionInfo(occasion.Date is null ? (DateTime?)null : DateTime.SpecifyKind((DateTime)occasion.Date, DateTimeKind.Utc),
				occasion.Venue,
				occasion.Service);
		}

		private static AutoPublishDto MapAutoPublishInfo(AutoPublishInfo autoPublish)
		{
			if(autoPublish is null)
				return null;

			return new AutoPublishDto
			{
				Date = autoPublish.Date,
				AuthorId = autoPublish.AuthorId,
				AuthorName = autoPublish.AuthorName,
				Active = autoPublish.Active,
			};
		}

		private static AutoPublishInfo MapAutoPublishInfo(AutoPublishDto autoPublish)
		{
			if(autoPublish is null)
				return null;

			// The constructor takes Date, AuthorId, AuthorName and Active, in that order.
			return new AutoPublishInfo(autoPublish.Date, autoPublish.AuthorId, autoPublish.AuthorName, autoPublish.Active);
		}

		private static LectionaryInfoDto MapLectionaryInfo(LectionaryInfo lectionaryInfo)
		{
			if(lectionaryInfo is null)
				return null;

			return new LectionaryInfoDto
			{
				ResourceId = lectionaryInfo.ResourceId,
				Reference = lectionaryInfo.Reference,
				LectionaryDay = lectionaryInfo.LectionaryDay,
				LectionarySeason = lectionaryInfo.LectionarySeason,
				LectionaryYear = lectionaryInfo.LectionaryYear
			};
		}

		private static LectionaryInfo MapLectionaryInfo(LectionaryInfoDto lectionaryInfo)
		{
			if(lectionaryInfo is null)
				return null;

			// All five lectionary fields are passed by position, in the same order as in the DTO
			// mapping above.
			return new LectionaryInfo(
				lectionaryInfo.ResourceId,
				lectionaryInfo.Reference,
				lectionaryInfo.LectionaryDay,
				lectionaryInfo.LectionarySeason,
				lectionaryInfo.LectionaryYear);
		}

		/// <summary>
		/// Builds the logic item from a DTO. A non-null Heading makes a heading item, otherwise a
		/// non-null Block makes a block item, and otherwise the result is a tombstone. SyncId.Parse
		/// is used because the public callers have already validated the ID.
		/// </summary>
		private static SermonWriterSyncItem Map(SyncItemDto syncItem, int apiVersion, bool isUpload)
		{
			if(syncItem is null)
				throw new ArgumentNullException(nameof(syncItem));

			var id = SyncId.Parse(syncItem.Id);

			if(syncItem.Heading is not null)
			{
				var occasions = syncItem.Heading.Occasions;
				var slideGroup = syncItem.Heading.SlideGroup;
				var autoPublish = syncItem.Heading.AutoPublish;
				var language = syncItem.Heading.Language;
				var notebookId = syncItem.Heading.NotebookId;
				var isTemplate = syncItem.Heading.IsTemplate;
				var lectionaryInfo = syncItem.Heading.LectionaryInfo;
				var extra = syncItem.Extra;

				// Upgrade of an upload from an older client. Each field kept in Extra is moved
				// back into the item, and its Extra entry is cleared, using the thresholds that
				// the download path used.
				if(isUpload && apiVersion < SyncContentType.Current.ApiVersion)
				{
					var extraDto = ConvertExtraJObjectToDto<DocumentHeadingExtraDto>(syncItem.Extra);

					if(apiVersion <= 1)
					{
						// For version 0 or 1 the heading's own occasions are replaced by the ones
						// in Extra, even when Extra holds none.
						occasions = extraDto.Occasions;
						extraDto.Occasions = null;
					}
					else if(apiVersion <= 7)
					{
						// Puts back the Service lost on the heading for versions 2 to 7. Each
						// heading occasion takes the Service of the first Extra occasion with the
						// same Date and Venue, and that Extra entry is removed, so duplicates pair
						// off in order. For example, a heading entry (May 1, Main) with an Extra
						// entry (May 1, Main, Early) gets Service Early. An occasion whose date or
						// venue was edited finds no match. This updates the input DTO's occasion
						// objects directly.
						if(extraDto.Occasions != null && occasions != null)
						{
							var extraOccasions = extraDto.Occasions.ToList();
							foreach(var occasion in occasions)
							{
								var matchingExtraOccasion = extraOccasions.FirstOrDefault(x => x.Date == occasion.Date && x.Venue == occasion.Venue);
								if(matchingExtraOccasion != null)
								{
									occasion.Service = matchingExtraOccasion.Service;
									extraOccasions.Remove(matchingExtraOccasion);
								}
							}
						}

						extraDto.Occasions = null;
					}

					// Rich text is restored only when Extra still holds the saved media. Otherwise
					// the plain-text values are kept as they are.
					if(apiVersion <= 2 && slideGroup != null && extraDto.MediaData != null)
					{
						ConvertMediaDataFieldsToRichText(slideGroup.Media.Data, extraDto.MediaData);

						extraDto.MediaData = null;
					}

					if(apiVersion <= 4)
					{
						// For version 4 and below the heading's values are replaced by the ones in
						// Extra.
						language = extraDto.Language;
						extraDto.Language = null;

						autoPublish = extraDto.AutoPublish;
						extraDto.AutoPublish = null;
					}

					if(apiVersion <= 6)
					{
						notebookId = extraDto.NotebookId;
						extraDto.NotebookId = null;
					}

					if(apiVersion <= 7)
					{
						isTemplate = extraDto.IsTemplate;
						extraDto.IsTemplate = null;
					}

					if(apiVersion <= 8)
					{
						lectionaryInfo = extraDto.LectionaryInfo;
						extraDto.LectionaryInfo = null;
					}

					extra = ConvertExtraDtoToJObject(extraDto);
				}

				// Heading dates are marked UTC, ExternalId is parsed from the lower, no-dash form,
				// and whatever remains in Extra is stored as serialized JSON.
				return new DocumentHeadingSyncItem(
					id,
					syncItem.IsDeleted,
					syncItem.Version,
					syncItem.Epoch,
					syncItem.ModifiedDate,
					title: syncItem.Heading.Title,
					groupId: syncItem.Heading.GroupId,
					externalId: syncItem.Heading.ExternalId == null ? (Guid?)null : GuidUtility.FromLowerNoDashString(syncItem.Heading.ExternalId),
					author: MapAuthor(syncItem.Heading.Author),
					church: MapChurch(syncItem.Heading.Church),
					series: syncItem.Heading.Series,
					date: syncItem.Heading.Date is null ? (DateTime?)null : DateTime.SpecifyKind((DateTime)syncItem.Heading.Date, DateTimeKind.Utc),
					tags: MapTags(syncItem.Heading.Tags),
					audience: syncItem.Heading.Audience,
					notes: syncItem.Heading.Notes,
					description: syncItem.Heading.Description,
					slideGroup: MapSlideGroup(slideGroup),
					notebookId: notebookId,
					isTemplate: isTemplate,
					lectionaryInfo: MapLectionaryInfo(lectionaryInfo),
					exports: syncItem.Heading.Exports?.Select(MapExportInfo),
					occasions: occasions?.Select(MapOccasionInfo),
					autoPublish: MapAutoPublishInfo(autoPublish),
					language: language,
					uiVersion: syncItem.Heading.UIVersion,
					serializedSyncTraits: extra is null ? null : JsonUtility.ToJson(extra));
			}

			if(syncItem.Block is not null)
			{
				var kind = syncItem.Block.Kind;
				var slideGroups = syncItem.Block.SlideGroups;
				var passage = syncItem.Block.Passage;
				var editablePassage = syncItem.Block.EditablePassage;
				var editableClipping = syncItem.Block.EditableClipping;
				var extra = syncItem.Extra;

				if(isUpload && apiVersion < SyncContentType.Current.ApiVersion)
				{
					var extraDto = ConvertExtraJObjectToDto<BlockExtraDto>(syncItem.Extra);

					if(apiVersion <= 1)
					{
						// The kind is restored only when Extra holds exactly the illustration
						// kind. Any other value stays in Extra.
						if(extraDto.Illustration == BlockKindMapper.Map(BlockKind.Illustration))
						{
							kind = extraDto.Illustration;
							extraDto.Illustration = null;
						}
					}

					if(apiVersion <= 2 && slideGroups != null && extraDto.MediaData != null)
					{
						// Slide group media and saved media are paired by position. ZipTruncate
						// stops at the shorter list, so extra entries on either side are ignored.
						foreach(var pair in slideGroups.WhereNotNull().Select(x => x.Media).ZipTruncate(extraDto.MediaData))
						{
							ConvertMediaDataFieldsToRichText(pair.First.Data, pair.Second);
						}

						extraDto.MediaData = null;
					}

					if(apiVersion <= 3 && passage != null && extraDto.PassageOptions != null)
					{
						// This assigns directly to the input DTO's passage before it is mapped.
						passage.Options = extraDto.PassageOptions;

						extraDto.PassageOptions = null;
					}

					if(apiVersion <= 11)
					{
						if(extraDto.EditablePassage != null)
						{
							editablePassage = extraDto.EditablePassage;
							extraDto.EditablePassage = null;
						}
						if(extraDto.EditableClipping != null)
						{
							editableClipping = extraDto.EditableClipping;
							extraDto.EditableClipping = null;
						}
					}

					extra = ConvertExtraDtoToJObject(extraDto);
				}

				// Missing Question, Handout and NeedsSlides become false, and a missing Rank
				// becomes 0.
				return new BlockSyncItem(
					id,
					syncItem.IsDeleted,
					syncItem.Version,
					syncItem.Epoch,
					syncItem.ModifiedDate,
					kind: kind,
					question: syncItem.Block.Question ?? false,
					handout: syncItem.Block.Handout ?? false,
					needsSlides: syncItem.Block.NeedsSlides ?? false,
					indent: syncItem.Block.Indent,
					content: syncItem.Block.Content,
					style: syncItem.Block.Style,
					passage: MapPassage(passage),
					clipping: MapClipping(syncItem.Block.Clipping),
					editablePassage: MapEditablePassage(editablePassage),
					editableClipping: MapEditableClipping(editableClipping),
					rank: syncItem.Block.Rank ?? 0,
					slideGroups: slideGroups?.Select(MapSlideGroup).ToReadOnlyCollection(),
					uiVersion: syncItem.Block.UIVersion,
					serializedSyncTraits: extra is null ? null : JsonUtility.ToJson(extra));
			}

			// A tombstone is built from the ID and the envelope fields only; IsDeleted is not
			// passed.
			return new TombstoneSyncItem(id, syncItem.Version, syncItem.Epoch, syncItem.ModifiedDate);
		}

		/// <summary>
		/// Validates a heading DTO. A null heading yields nothing. Title is required, and Title,
		/// Series, Language and NotebookId have length limits. NotebookId must parse as a lower,
		/// no-dash GUID. The fields the upload path leaves out must be absent on upload, and the
		/// checks on them differ on download.
		/// </summary>
		private static IEnumerable<string> GetValidationErrors(DocumentHeadingDto heading, bool isUpload)
		{
			if(heading is null)
				yield break;

			if(StringUtility.IsNullOrEmpty(heading.Title))
				yield return "Title must be set.";

			if(heading.Title != null && heading.Title.Length > DocumentHeadingSyncItem.MaxTitleLength)
				yield return StringUtility.FormatInvariant("Title must not be longer than {0} characters.", DocumentHeadingSyncItem.MaxTitleLength);

			if(heading.Series != null && heading.Series.Length > DocumentHeadingSyncItem.MaxSeriesLength)
				yield return StringUtility.FormatInvariant("Series must not be longer than {0} characters", DocumentHeadingSyncItem.MaxSeriesLength);

			if(heading.Language != null && heading.Language.Length > DocumentHeadingSyncItem.MaxLanguageLength)
				yield return StringUtility.FormatInvariant("Language must not be longer than {0} characters", DocumentHeadingSyncItem.MaxLanguageLength);

			if(heading.NotebookId != null && heading.NotebookId.Length > DocumentHeadingSyncItem.MaxNotebookIdLength)
				yield return StringUtility.FormatInvariant("NotebookId must not be longer than {0} characters", DocumentHeadingSyncItem.MaxNotebookIdLength);

			// A non-null NotebookId must parse, so an empty string fails here.
			if(heading.NotebookId != null && GuidUtility.TryFromLowerNoDashString(heading.NotebookId) is null)
				yield return "NotebookId must be null or a valid lower, no-dash GUID.";

			if(isUpload)
			{
				if(heading.GroupId != null)
					yield return "GroupId must not be set during a sync up.";

				if(heading.ExternalId != null)
					yield return "ExternalId must not be set during a sync up.";

				if(heading.Exports != null)
					yield return "Exports must not be set during a sync up.";
			}
			else
			{
				// A negative GroupId yields this message. The message wording does not match the
				// check.
				if(heading.GroupId != null && heading.GroupId < 0)
					yield return "GroupId must not be non-negative.";

				// This runs whether or not ExternalId is set, unlike the upload branch, which
				// checks only whether it is present.
				if(GuidUtility.TryFromLowerNoDashString(heading.ExternalId) is null)
					yield return "ExternalId must be a valid lower, no-dash GUID.";

				if(heading.Exports != null && heading.Exports.Any(x => !SermonWriterExportKindMapper.IsValidExportKind(x.Kind)))
					yield return "Exports must contain valid kinds.";
			}

			// Nested errors are prefixed with Author, Church or AutoPublish.
			foreach(var x in GetValidationErrors(heading.Author).Select(x => StringUtility.FormatInvariant("Author: {0}", x))
				.Concat(GetValidationErrors(heading.Church).Select(x => StringUtility.FormatInvariant("Church: {0}", x)))
				.Concat(GetValidationErrors(heading.AutoPublish).Select(x => StringUtility.FormatInvariant("AutoPublish: {0}", x))))
			{
				yield return x;
			}
		}

		/// <summary>
		/// Validates a block DTO. A null Kind yields two messages, "Kind must be set." and "Kind
		/// must be a valid block kind.". Clipping and Passage are required only when the kind maps
		/// to those block kinds.
		/// </summary>
		private static IEnumerable<string> GetValidationErrors(BlockDto block)
		{
			if(block is null)
				yield break;

			if(block.Kind is null)
				yield return "Kind must be set.";

			if(block.Style != null && block.Style.Length > BlockSyncItem.MaxStyleLength)
				yield return StringUtility.FormatInvariant("Style must not be longer than {0} characters", BlockSyncItem.MaxStyleLength);

			// The kind-dependent checks below are skipped for an invalid kind, so that case
			// produces no misleading follow-up messages.
			var isValidBlockKind = block.Kind is not null && BlockKindMapper.IsValidBlockKind(block.Kind);
			if(!isValidBlockKind)
				yield return "Kind must be a valid block kind.";

			if(isValidBlockKind && BlockKindMapper.Map(block.Kind) == BlockKind.Clipping && block.Clipping is null)
				yield return "Clipping must be set if the block kind is 'clipping'";

			if(isValidBlockKind && BlockKindMapper.Map(block.Kind) == BlockKind.Passage && block.Passage is null)
				yield return "Passage must be set if the block kind is 'passage'";

			// Nested errors are prefixed with the name of the part, for example "Clipping:
			// TextRange must be set.".
			foreach(var x in GetValidationErrors(block.Clipping).Select(x => StringUtility.FormatInvariant("Clipping: {0}", x))
				.Concat(GetValidationErrors(block.Passage).Select(x => StringUtility.FormatInvariant("Passage: {0}", x)))
				.Concat(GetValidationErrors(block.EditablePassage).Select(x => StringUtility.FormatInvariant("EditablePassage: {0}", x)))
				.Concat(GetValidationErrors(block.EditableClipping).Select(x => StringUtility.FormatInvariant("EditableClipping: {0}", x))))
			{
				yield return x;
			}
		}

		private static IEnumerable<string> GetValidationErrors(AuthorDto author)
		{
			if(author is null)
				yield break;

			// An empty name counts as missing, and a non-null name is also limited to
			// AuthorInfo.MaxNameLength characters.
			if(StringUtility.IsNullOrEmpty(author.Name))
				yield return "Name must be set.";

			if(author.Name != null && author.Name.Length > AuthorInfo.MaxNameLength)
				yield return StringUtility.FormatInvariant("Name must not be longer than {0} characters", AuthorInfo.MaxNameLength);
		}

		private static IEnumerable<string> GetValidationErrors(ChurchDto church)
		{
			if(church is null)
				yield break;

			if(StringUtility.IsNullOrEmpty(church.Title))
				yield return "Title must be set.";

			if(church.Title != null && church.Title.Length > ChurchInfo.MaxTitleLength)
				yield return StringUtility.FormatInvariant("Title must not be longer than {0} characters", ChurchInfo.MaxTitleLength);
		}

		/// <summary>
		/// The date has no null check, and it must be marked UTC. A local or unspecified kind is
		/// rejected even when the clock value is right.
		/// </summary>
		private static IEnumerable<string> GetValidationErrors(AutoPublishDto autoPublish)
		{
			if(autoPublish is null)
				yield break;

			if(autoPublish.Date.Kind != DateTimeKind.Utc)
				yield return "Date must be of type DateTimeKind.Utc";

			if(autoPublish.AuthorName != null && autoPublish.AuthorName.Length > AutoPublishInfo.MaxNameLength)
				yield return StringUtility.FormatInvariant("AuthorName must not be longer than {0} characters", AutoPublishInfo.MaxNameLength);
		}

		private static IEnumerable<string> GetValidationErrors(PassageDto passage)
		{
			if(passage is null)
				yield break;

			// Only the length of Reference is checked; a null reference passes.
			if(passage.Reference != null && passage.Reference.Length > Passage.MaxReferenceLength)
				yield return StringUtility.FormatInvariant("Reference must not be longer than {0} characters.", Passage.MaxReferenceLength);

			foreach(var x in GetValidationErrors(passage.Resource).Select(x => StringUtility.FormatInvariant("Resource: {0}", x))
				.Concat(GetValidationErrors(passage.Options).Select(x => StringUtility.FormatInvariant("Options: {0}", x))))
			{
				yield return x;
			}
		}

		private static IEnumerable<string> GetValidationErrors(EditablePassageDto editablePassage)
		{
			if(editablePassage is null)
				yield break;

			if(editablePassage.Reference != null && editablePassage.Reference.Length > EditablePassage.MaxReferenceLength)
				yield return StringUtility.FormatInvariant("Reference must not be longer than {0} characters.", EditablePassage.MaxReferenceLength);

			// A GroupId is required. An empty string fails here, and a too-long one fails the
			// length check below.
			if(string.IsNullOrEmpty(editablePassage.GroupId))
				yield return "EditablePassage must include a GroupId";

			if(editablePassage.GroupId != null && editablePassage.GroupId.Length > EditablePassage.MaxGroupIdLength)
				yield return StringUtility.FormatInvariant("GroupId must not be longer than {0} characters.", EditablePassage.MaxGroupIdLength);

			foreach(var x in GetValidationErrors(editablePassage.Resource).Select(x => StringUtility.FormatInvariant("Resource: {0}", x)))
			{
				yield return x;
			}
		}

		private static IEnumerable<string> GetValidationErrors(EditableClippingDto editableClipping)
		{
			if(editableClipping is null)
				yield break;

			// Unlike a general resource, an editable clipping requires a resource with a non-empty
			// Version. An empty Version also fails the nested resource check, so it yields two
			// messages.
			if(editableClipping.Resource is null)
				yield return "Resource must be set.";

			if(editableClipping.Resource != null && string.IsNullOrEmpty(editableClipping.Resource.Version))
				yield return "Resource version must be set.";

			if(StringUtility.IsNullOrWhiteSpace(editableClipping.TextRange))
				yield return "TextRange must be set.";

			if(editableClipping.TextRange != null && editableClipping.TextRange.Length > EditableClipping.MaxTextRangeLength)
				yield return StringUtility.FormatInvariant("TextRange must not be longer than {0} characters.", EditableClipping.MaxTextRangeLength);

			if(editableClipping.Position != null && editableClipping.Position.Length > EditableClipping.MaxPositionLength)
				yield return StringUtility.FormatInvariant("Position must not be longer than {0} characters.", EditableClipping.MaxPositionLength);

			if(editableClipping.Title != null && editableClipping.Title.Length > EditableClipping.MaxTitleLength)
				yield return StringUtility.FormatInvariant("Title must not be longer than {0} characters.", EditableClipping.MaxTitleLength);

			if(string.IsNullOrEmpty(editableClipping.GroupId))
				yield return "EditableClipping must include a GroupId";

			if(editableClipping.GroupId != null && editableClipping.GroupId.Length > EditableClipping.MaxGroupIdLength)
				yield return StringUtility.FormatInvariant("GroupId must not be longer than {0} characters.", EditableClipping.MaxGroupIdLength);

			foreach(var x in GetValidationErrors(editableClipping.Resource).Select(x => StringUtility.FormatInvariant("Resource: {0}", x)))
			{
				yield return x;
			}
		}

		/// <summary>
		/// A null StyleName is allowed, but an empty one is not, and length is limited to
		/// PassageOptions.MaxStyleLength.
		/// </summary>
		private static IEnumerable<string> GetValidationErrors(PassageOptionsDto options)
		{
			if(options is null)
				yield break;

			if(options.StyleName != null && options.StyleName.Length == 0)
				yield return "StyleName must not be empty.";

			if(options.StyleName != null && options.StyleName.Length > PassageOptions.MaxStyleLength)
				yield return StringUtility.FormatInvariant("StyleName must not be longer than {0} characters.", PassageOptions.MaxStyleLength);
		}

		private static IEnumerable<string> GetValidationErrors(ClippingDto clipping)
		{
			if(clipping is null)
				yield break;

			if(clipping.Resource is null)
				yield return "Resource must be set.";

			// A clipping's resource version must not be blank. This test is whitespace-based,
			// while the editable clipping check tests only for empty.
			if(clipping.Resource != null && StringUtility.IsNullOrWhiteSpace(clipping.Resource.Version))
				yield return "Resource version must be set.";

			if(StringUtility.IsNullOrWhiteSpace(clipping.TextRange))
				yield return "TextRange must be set.";

			if(clipping.TextRange != null && clipping.TextRange.Length > Clipping.MaxTextRangeLength)
				yield return StringUtility.FormatInvariant("TextRange must not be longer than {0} characters.", Clipping.MaxTextRangeLength);

			if(clipping.Position != null && clipping.Position.Length > Clipping.MaxPositionLength)
				yield return StringUtility.FormatInvariant("Position must not be longer than {0} characters.", Clipping.MaxPositionLength);

			if(clipping.Title != null && clipping.Title.Length > Clipping.MaxTitleLength)
				yield return StringUtility.FormatInvariant("Title must not be longer than {0} characters.", Clipping.MaxTitleLength);

			foreach(var x in GetValidationErrors(clipping.Resource).Select(x => StringUtility.FormatInvariant("Resource: {0}", x)))
			{
				yield return x;
			}
		}

		/// <summary>
		/// Validates a resource reference. Id must be non-blank and within length. Version may be
		/// null but not empty, and the titles have length limits.
		/// </summary>
		private static IEnumerable<string> GetValidationErrors(ResourceInfoDto resource)
		{
			if(resource is null)
				yield break;

			if(StringUtility.IsNullOrWhiteSpace(resource.Id))
				yield return "Id must be set.";

			if(resource.Id != null && resource.Id.Length > ResourceInfo.MaxResourceIdLength)
				yield return StringUtility.FormatInvariant("Id must not be longer than {0} characters.", ResourceInfo.MaxResourceIdLength);

			if(resource.Version?.Length == 0)
				yield return "Version must be null or non-empty.";

			if(resource.Title != null && resource.Title.Length > ResourceInfo.MaxTitleLength)
				yield return StringUtility.FormatInvariant("Title must not be longer than {0} characters.", ResourceInfo.MaxTitleLength);

			if(resource.AbbreviatedTitle != null && resource.AbbreviatedTitle.Length > ResourceInfo.MaxAbbreviatedTitleLength)
				yield return StringUtility.FormatInvariant("AbbreviatedTitle must not be longer than {0} characters.", ResourceInfo.MaxAbbreviatedTitleLength);
		}

		/// <summary>
		/// These settings ignore unknown properties. Every read of Extra in this class uses them,
		/// so validation and mapping accept the same JSON.
		/// </summary>
		private static readonly JsonInputSettings s_jsonInputSettings = new JsonInputSettings() { IgnoresExtraProperties = true };

		public static readonly int MaxValuesJsonLength = 4096;
	}
}
