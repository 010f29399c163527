/*
 * Converts sermon notes into per-note lists of sermon blocks in two passes. The first pass walks
 * each note's anchors and rich-text content. It builds blocks directly for references, headwords
 * and rich text, and queues text-range anchors whose content must be fetched. The second pass
 * sends every queued anchor to the service in one batch and fills each queued entry, matched by
 * position, with a clipping block built from the returned content. Notes without an id are
 * skipped, and notes that end with no blocks are dropped from the result.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Libronix.DataTypes;
using Libronix.Globalization;
using Libronix.RichText;
using Libronix.RichText.Conversions;
using Libronix.RichText.Filters;
using Libronix.Utility;
using Libronix.Utility.Logging;
using Lorvinix.SermonWriterApi.Client.Dtos;

namespace Lorvinix.SermonWriterApi.Client.Import
{
	public static class SermonBlockImportFromNoteUtility
	{
		/// <summary>
		/// A note's blocks keep the order of its anchors, followed by the blocks from its rich
		/// text. Queued text-range entries hold their slot until the batch load fills them. An
		/// entry that is never filled keeps a null Block, which the final projection removes.
		/// </summary>
		public static async Task<ReadOnlyCollection<SermonBlocksForNoteDto>> ImportBlocksFromNotes(
			IEnumerable<SermonNoteDto> notes, ISermonBlockImportFromNoteService service, bool generateBlockIds,
			IDataTypeRenderer dataTypeRenderer, CancellationToken cancellationToken)
		{
			var importingBlocksForNotes = new List<ImportingSermonBlocksForNote>();
			foreach (SermonNoteDto note in notes)
			{
				// Every intermediate entry and every result item is keyed by the note id, so a
				// note without one is logged and left out entirely.
				if (note.NoteId == null)
				{
					Log.Error("Missing NoteId");
					continue;
				}

				var blocks = new List<ImportingSermonBlock>();
				if (note.Anchors != null)
				{
					foreach (SermonNoteAnchorDto anchor in note.Anchors)
					{
						// A null return means the anchor was unusable and has already been logged,
						// so it adds nothing to the note.
						ImportingSermonBlock block = CreateIntermediateBlockFromNoteAnchor(note.NoteId, anchor, generateBlockIds);
						if (block != null)
							blocks.Add(block);
					}
				}

				if (note.Content != null)
				{
					if (note.Content.RichText != null)
					{
						// The note's rich text arrives as XML and must be parsed with the
						// service's serializer before it can be split into blocks.
						ReadOnlyCollection<RichTextElement> richTextElements = service.GetRichTextSerializer().ReadRichTextFromXml(note.Content.RichText);

						IEnumerable<SermonBlockDto> blocksFromRichText = await SermonBlockImportUtility.ImportBlocksFromRichText(
							richTextElements, generateBlockIds, dataTypeRenderer, cancellationToken).ConfigureAwait(false);
						blocks.AddRange(blocksFromRichText.Select(x => new ImportingSermonBlock { NoteId = note.NoteId, Block = x }));
					}
					else
					{
						Log.Error("Missing note content.RichText for note " + note.NoteId);
					}
				}

				importingBlocksForNotes.Add(new ImportingSermonBlocksForNote { NoteId = note.NoteId, Blocks = blocks });
			}

			// Only entries created for text-range anchors have TextRangeAnchorToLoad set.
			// SelectMany flattens across all notes, so a single batch request covers every note.
			List<ImportingSermonBlock> blocksNeedingTextRangeContents = importingBlocksForNotes.SelectMany(x => x.Blocks)
				.Where(x => x.TextRangeAnchorToLoad != null).ToList();
			// The results are read by index, so they must come back in the order of the anchors
			// sent and at least as many. A null collection leaves every queued block empty.
			ReadOnlyCollection<ContentForTextRange> loadedContents = await service.GetContentForTextRangeAnchorBatchAsync(
				blocksNeedingTextRangeContents.Select(x => x.TextRangeAnchorToLoad).ToList(), cancellationToken);
			if (loadedContents != null)
			{
				// Example: if note A queues a1 and note B queues b1 and b2, then loadedContents[1]
				// fills b1. The list holds the same ImportingSermonBlock objects as the per-note
				// lists, so assigning Block here updates note B's list in place.
				for (var i = 0; i < blocksNeedingTextRangeContents.Count; i++)
				{
					ContentForTextRange content = loadedContents[i];
					if (content != null)
					{
						blocksNeedingTextRangeContents[i].Block = CreateBlockFromNoteAnchorTextRangeContent(blocksNeedingTextRangeContents[i].NoteId,
							blocksNeedingTextRangeContents[i].TextRangeAnchorToLoad, content, generateBlockIds);
					}
				}
			}

			// WhereNotNull drops entries whose content never loaded or failed to convert, and a
			// note left with no blocks produces no result entry.
			ReadOnlyCollection<SermonBlocksForNoteDto> result = importingBlocksForNotes.Select(x => new SermonBlocksForNoteDto
				{
					Blocks = x.Blocks.Select(b => b.Block).WhereNotNull().ToReadOnlyCollection(),
					NoteId = x.NoteId,
				}).Where(x => x.Blocks.Count != 0).ToReadOnlyCollection();
			return result;
		}

		/// <summary>
		/// Reference, Headword and TextRange are tried in that order, and the first one present
		/// decides the outcome. An anchor whose Reference fails to load is therefore not retried as
		/// a headword or text range. Returns null, after logging, for any unusable anchor.
		/// </summary>
		private static ImportingSermonBlock CreateIntermediateBlockFromNoteAnchor(string noteId, SermonNoteAnchorDto anchor,
			bool generateBlockIds)
		{
			// Anchors passed to Bible have Reference.Raw and Reference.Display.
			// Anchors passed to Dictionary have Headword.Text.
			// Anchors passed to other resources have TextRange probably.

			if (anchor.Reference != null)
			{
				if (anchor.Reference.Raw != null)
				{
					// TryLoadReference yields null for an unparseable string; that case and a null
					// Raw both reach the error log below.
					var reference = DataTypeUtility.TryLoadReference(anchor.Reference.Raw);
					if (reference != null)
					{
						return new ImportingSermonBlock
						{
							NoteId = noteId,
							Block = SermonBlockImportUtility.ImportBlockFromReference(reference, anchor.Reference.Display, generateBlockIds),
						};
					}
				}

				Log.Error("Unable to load anchor.Reference " + anchor.Reference.Raw + " for note " + noteId);
				return null;
			}

			if (anchor.Headword != null)
			{
				// A headword becomes a text block with a single bold content item holding the
				// headword text.
				return new ImportingSermonBlock
				{
					NoteId = noteId,
					Block = new SermonBlockDto
					{
						Id = generateBlockIds ? SermonBlockUtility.GenerateId() : null,
						Kind = BlockKindMapper.Map(BlockKind.Text),
						Content = new[]
						{
							new SermonBlockContentItemDto { Bold = true, Text = anchor.Headword.Text },
						}.AsReadOnly(),
					},
				};
			}

			if (anchor.TextRange != null)
			{
				// Anchors passed to other resources have TextRange probably.
				if (anchor.TextRange.ResourceId != null)
				{
					// New web note editor has content in anchor directly.
					if (!string.IsNullOrEmpty(anchor.PreviewRichText))
					{
						// Lookup and the direct location are each all-or-nothing. A present Lookup
						// needs Offset, Length and Version together, and the direct location needs
						// all three of those or none of them.
						bool hasLookup = anchor.TextRange.Lookup != null;
						bool haveLookupCriteria = hasLookup && anchor.TextRange.Lookup.Offset != null &&
							anchor.TextRange.Lookup.Length != null && anchor.TextRange.Lookup.Version != null;
						if (hasLookup && !haveLookupCriteria)
						{
							Log.Error("Invalid TextRange.Lookup for note " + noteId);
							return null;
						}

						bool hasNoLocation = anchor.TextRange.Offset == null && anchor.TextRange.Length == null && anchor.TextRange.Version == null;
						bool haveLocationCriteria = anchor.TextRange.Offset != null && anchor.TextRange.Length != null && anchor.TextRange.Version != null;
						if (!hasNoLocation && !haveLocationCriteria)
						{
							Log.Error("Invalid TextRange location for note " + noteId);
							return null;
						}

						bool haveSavedPositionCriteria = anchor.TextRange.Saved != null;
						// Any one of a lookup, a complete location or a saved position is enough
						// to queue the anchor. Example: no Lookup and no Offset/Length/Version,
						// but Saved set, is queued. The block itself is built after the batch
						// load.
						if (hasLookup || !hasNoLocation || haveSavedPositionCriteria)
						{
							// Queue for batch load.
							return new ImportingSermonBlock { NoteId = noteId, TextRangeAnchorToLoad = anchor };
						}

						// This does not return; control falls through to the TextRange.Reference
						// check below.
						Log.Error("Missing TextRange anchor position information in " + anchor.TextRange.ResourceId + " in note " + noteId);
					}
					else
					{
						// Navigation only notes (in PBB only?) have TextRange that simply indicates the resource to open (not contents).
						if (anchor.TextRange.ResourceId.StartsWithOrdinal("PBB:"))
							Log.Info("No TextRange PreviewRichText for PBB anchor in " + anchor.TextRange.ResourceId + " in note " + noteId);
						else
							Log.Error("No TextRange PreviewRichText for anchor in " + anchor.TextRange.ResourceId + " in note " + noteId);
					}
				}

				// Anchors explicitly passed to Bible have TextRange.Reference probably.
				if (anchor.TextRange.Reference != null)
				{
					// This is reached both when ResourceId is null and when the resource path did
					// not queue the anchor. A text range with a resource that lacks preview text
					// can still become a reference block here.
					if (anchor.TextRange.Reference.Raw != null)
					{
						var reference = DataTypeUtility.TryLoadReference(anchor.TextRange.Reference.Raw);
						if (reference != null)
						{
							return new ImportingSermonBlock
							{
								NoteId = noteId,
								Block = SermonBlockImportUtility.ImportBlockFromReference(reference, anchor.TextRange.Reference.Display,
									generateBlockIds),
							};
						}
					}

					Log.Error("Unable to load anchor TextRange.Reference " + anchor.TextRange.Reference.Raw + " for note " + noteId);
					return null;
				}

				Log.Error("No anchor TextRange.ResourceId or TextRange.Reference for note " + noteId);
				return null;
			}

			Log.Error("Empty Anchor for note " + noteId);
			return null;
		}

		/// <summary>
		/// Needs loaded rich text plus a resolved Position and Saved value. Citation footnotes are
		/// stripped before conversion, so plain text and slide text both omit them. Returns null,
		/// after logging, when content or version is missing.
		/// </summary>
		private static SermonBlockDto CreateBlockFromNoteAnchorTextRangeContent(string noteId, SermonNoteAnchorDto anchor,
			ContentForTextRange content, bool generateBlockIds)
		{
			if (content.RichTextContent == null || content.TextRange?.Position == null || content.TextRange?.Saved == null)
			{
				Log.Error("Missing text range contents for note " + noteId);
				return null;
			}

			IEnumerable<RichTextElement> filteredText = s_removeCitationFilter.Execute(content.RichTextContent);
			string plainText = RichTextToPlainText.Convert(filteredText).Trim();

			// The plain text is split at the current culture's sentence breaks, each piece is
			// trimmed, empty pieces are dropped, and the rest are joined with blank lines to form
			// the slide text.
			string slideText = TextBreaker.SplitOnTextBreaks(plainText, TextBreaker.GetSentenceBreaks(plainText, Culture.Current.LanguageName))
				.Select(x => x.ToString().Trim()).Where(x => x.Length > 0).Join("\n\n");

			// The title prefers the anchor's own Reference display, then the text range's
			// Reference display, and falls back to the loaded contents-entry title.
			string title = (anchor.Reference ?? anchor.TextRange.Reference)?.Display ?? content.ContentsEntryTitle;
			// Queued anchors with a Lookup were checked to have a Version, so the Saved fallback
			// below only matters for anchors without a lookup or location version.
			string version = anchor.TextRange.Lookup != null ? anchor.TextRange.Lookup.Version : anchor.TextRange.Version;
			if (version == null)
			{
				if (anchor.TextRange.Saved != null)
				{
					var savedValues = new ParametersDictionary(anchor.TextRange.Saved);
					// Saved is parsed as a parameter string and its "Version" entry supplies the
					// resource version.
					version = savedValues["Version"];
				}
				else
				{
					Log.Error("Missing anchor version for note " + noteId);
					return null;
				}
			}

			var block = new SermonBlockDto
			{
				Id = generateBlockIds ? SermonBlockUtility.GenerateId() : null,
				Kind = BlockKindMapper.Map(BlockKind.Clipping),
				Clipping = new SermonClippingDto
				{
					Resource = new SermonResourceDto { Id = anchor.TextRange.ResourceId, Title = anchor.TextRange.ResourceFullTitle, Version = version },
					TextRange = new SermonTextRangeDto { Position = content.TextRange.Position, Saved = content.TextRange.Saved },
					Title = title,
					SlideText = slideText,
				},
				Content = new[]
				{
					new SermonBlockContentItemDto { Text = plainText },
				}.AsReadOnly(),
			};
			return block;
		}

		private static readonly Logger Log = LogManager.GetLogger(nameof(SermonBlockImportFromNoteUtility));

		/// <summary>
		/// Footnotes flagged as citations are removed so their text does not appear in clipping
		/// text.
		/// </summary>
		private static readonly RichTextRemoveElementsFilter s_removeCitationFilter = new RichTextRemoveElementsFilter
		{
			RemoveElementCallback = x => x is RichTextFootnote footnote && footnote.IsCitation == true,
		};

		/// <summary>
		/// Mutable holder for one note's blocks while their text-range contents are still pending.
		/// </summary>
		private class ImportingSermonBlocksForNote
		{
			public string NoteId { get; set; }
			public IList<ImportingSermonBlock> Blocks { get; set; }
		}

		/// <summary>
		/// Each entry either has Block set at creation, or has TextRangeAnchorToLoad set, with
		/// Block assigned after the batch load.
		/// </summary>
		private class ImportingSermonBlock
		{
			/// <summary>
			/// ID of the note with the block
			/// </summary>
			public string NoteId { get; set; }

			/// <summary>
			/// Anchor to load to fill-in <see cref="Block"/>
			/// </summary>
			public SermonNoteAnchorDto TextRangeAnchorToLoad { get; set; }

			/// <summary>
			/// The generated block
			/// </summary>
			public SermonBlockDto Block { get; set; }
		}
	}
}
