/*
 * Checks conversions between sermon blocks and rich text. Blocks go to rich text and back. Content
 * items render blanks and highlights under each rendering mode. References, lists and indented
 * paragraphs in rich text become block kinds, and notes anchored to references, headwords and text
 * ranges become blocks. Renderer renders a reference as its raw value in brackets, so the display
 * text in results is predictable. NoteService returns one fixed rich text for every text-range
 * anchor and records how many anchors each batch call receives.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Libronix.DataTypes;
using Libronix.RichText;
using Libronix.Utility;
using Lorvinix.SermonWriterApi.Client.Dtos;
using Lorvinix.SermonWriterApi.Client.Import;
using Xunit;

namespace Lorvinix.SermonWriterApi.Client.Tests
{
	public class RichTextTests
	{
		[Fact]
		public async Task BlocksRoundTripThroughRichText()
		{
			// The highlight sets size and color but no stroke, so the round trip can show that an
			// unset StrokeKind stays null.
			var highlight = new SpeakerHighlightDto { TextSize = "l", TextColor = "fg-color-2" };
			var block = new SermonBlockDto
			{
				Content = new[]
				{
					new SermonBlockContentItemDto { Text = "Love ", Bold = true },
					new SermonBlockContentItemDto { Text = "John 3:16", Reference = new SermonReferenceDto { Raw = "bible.43.3.16" } },
					new SermonBlockContentItemDto { Text = "grace", Blank = true, Highlight = highlight },
				}.AsReadOnly(),
			};

			// Converting to rich text is synchronous, but converting back is awaited because
			// display text for references comes from the renderer.
			var rich = SermonBlockUtility.ConvertBlocksToRichText([block]);
			var result = Assert.Single(await SermonBlockUtility.CreateBlocksFromRichText(rich, new Renderer(), CancellationToken.None));

			// The block was built without an id, yet the result has a generated one starting with
			// "b".
			Assert.StartsWith("b", result.Id);
			// A block built without a kind comes back as a text block.
			Assert.Equal(BlockKind.Text, BlockKindMapper.Map(result.Kind));
			Assert.Equal(["Love ", "John 3:16", "grace"], result.Content.Select(x => x.Text));
			Assert.Equal([true, false, false], result.Content.Select(x => x.Bold));
			Assert.Equal([false, false, true], result.Content.Select(x => x.Blank));
			Assert.Equal("bible.43.3.16", result.Content[1].Reference.Raw);
			// Only the raw reference survives the round trip. Its display text is rebuilt by
			// Renderer as the raw value in brackets; it is not taken from the "John 3:16" run
			// text.
			Assert.Equal("[bible.43.3.16]", result.Content[1].Reference.Text);
			Assert.Null(result.Content[0].Reference);
			// A highlight appears only where one was set, so the reference item has none.
			Assert.Null(result.Content[1].Highlight);
			Assert.Equal(("l", "fg-color-2", null), (result.Content[2].Highlight.TextSize, result.Content[2].Highlight.TextColor, result.Content[2].Highlight.StrokeKind));
		}

		/// <summary>
		/// Traced for the blank "ab". NamedStyle keeps the answer with the "Blank" style and leaves
		/// underline unset. HideAnswers replaces it with six non-breaking spaces and underlines
		/// them. ShowAnswers pads the answer with one non-breaking space on each side and
		/// underlines it.
		/// </summary>
		[Theory]
		[InlineData(SermonBlankRendering.NamedStyle, SermonHighlightRendering.NamedStyle, "ab", "Blank")]
		[InlineData(SermonBlankRendering.HideAnswers, SermonHighlightRendering.SurfaceText, "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0", null)]
		[InlineData(SermonBlankRendering.ShowAnswers, SermonHighlightRendering.None, "\u00A0ab\u00A0", null)]
		public void ContentRendersBlanksAndHighlights(SermonBlankRendering blankRendering, SermonHighlightRendering highlightRendering, string blankText, string blankStyle)
		{
			var highlight = new SpeakerHighlightDto { TextSize = "l", TextColor = "fg-color-2", StrokeKind = "underline", BackgroundColor = "bg-color-2" };
			var content = new[]
			{
				new SermonBlockContentItemDto { Text = "ab", Blank = true },
				new SermonBlockContentItemDto { Text = "cd", Highlight = highlight },
			};

			// The 14 passed last is the base size: under SurfaceText, the "l" text size becomes 14
			// × 1.33.
			var rich = SermonBlockUtility.ConvertContentToRichText(content, blankRendering, highlightRendering, 14);

			// There are always four elements: the blank run, then a span around the highlighted
			// run, closed by an end element. The span is present even when highlighting is None.
			Assert.Equal(4, rich.Count);
			var blank = Assert.IsType<RichTextRun>(rich[0]);
			Assert.Equal(blankText, blank.Text);
			Assert.Equal(blankStyle, blank.NamedStyle);
			// Underline is set only when the blank is drawn in place; with the named style it
			// stays null.
			Assert.Equal(blankStyle == null ? true : null, blank.HasUnderline);

			var span = Assert.IsType<RichTextSpan>(rich[1]);
			var run = Assert.IsType<RichTextRun>(rich[2]);
			Assert.IsType<RichTextEndElement>(rich[3]);
			bool named = highlightRendering == SermonHighlightRendering.NamedStyle;
			bool surface = highlightRendering == SermonHighlightRendering.SurfaceText;
			// NamedStyle mode writes every highlight property into the style name as key=value
			// pairs after "Highlight"; the other modes leave the name null.
			Assert.Equal(named ? "Highlight;TextSize=l;TextColor=fg-color-2;StrokeKind=underline;BackgroundColor=bg-color-2" : null, span.NamedStyle);
			// SurfaceText turns the highlight into a concrete font size, background color and font
			// color, and underlines the run for the "underline" stroke. None leaves all of these
			// unset.
			Assert.Equal(surface ? 14 * 1.33 : null, span.FontSize);
			Assert.Equal(surface ? Color32.FromArgb(128, 255, 159, 159) : null, span.BackgroundColor);
			Assert.Equal(surface ? Color32.FromRgb(166, 0, 0) : null, span.FontColor);
			Assert.Equal(surface ? true : null, run.HasUnderline);
			// The highlighted run keeps its text and never gets a named style of its own.
			Assert.Equal(("cd", null), (run.Text, run.NamedStyle));
		}

		[Fact]
		public async Task ImportsBlocksFromReferencesAndListsInRichText()
		{
			// The third argument differs between the two calls. With true, the bible reference
			// becomes a passage block with an id; with false, the headword becomes a text block
			// with no id.
			var passage = SermonBlockImportUtility.ImportBlockFromReference(DataTypeUtility.TryLoadReference("bible.1.1.1"), "Gen 1:1", true);
			Assert.Equal(BlockKind.Passage, BlockKindMapper.Map(passage.Kind));
			Assert.NotNull(passage.Id);
			Assert.Equal(("bible.1.1.1", "Gen 1:1"), (passage.Passage.Reference.Raw, passage.Passage.Reference.Text));

			var text = SermonBlockImportUtility.ImportBlockFromReference(DataTypeUtility.TryLoadReference("headword.grace"), "Grace", false);
			Assert.Equal(BlockKind.Text, BlockKindMapper.Map(text.Kind));
			Assert.Null(text.Id);
			var item = Assert.Single(text.Content);
			// The headword block holds a single item whose text is the given display text and
			// whose reference keeps both the raw and the display value.
			Assert.Equal(("Grace", "headword.grace", "Grace"), (item.Text, item.Reference.Raw, item.Reference.Text));

			// The markup covers a bulleted list with an ordered list nested in its item, a
			// paragraph starting with a number and a tab, a margin-indented paragraph starting
			// with "a)", and a plain italic paragraph.
			const string xml = """
				<RichText>
					<List Kind="Bulleted"><ListItem><Paragraph><Run>One</Run></Paragraph>
						<List Kind="Ordered"><ListItem><Paragraph><Run>Two</Run></Paragraph></ListItem></List>
					</ListItem></List>
					<Paragraph><Run>1.</Run><Tab/><Run>Point</Run></Paragraph>
					<Paragraph Margin="36"><Run>a) Sub</Run></Paragraph>
					<Paragraph><Run FontItalic="true">Plain</Run></Paragraph>
				</RichText>
				""";
			var blocks = (await SermonBlockImportUtility.ImportBlocksFromRichText(RichTextSerializer.Default.ReadRichTextFromXml(xml), false, new Renderer(), CancellationToken.None)).ToList();

			// Traced: nesting gives the ordered list indent 1. "1." followed by a tab becomes
			// Indented0, and the tab reads as a space in the text. Margin 36 becomes Indented1.
			// The plain paragraph stays Text.
			Assert.Equal([BlockKind.BulletedList, BlockKind.NumberedList, BlockKind.Indented0, BlockKind.Indented1, BlockKind.Text], blocks.Select(x => BlockKindMapper.Map(x.Kind)));
			Assert.Equal([0, 1, 0, 1, 0], blocks.Select(x => x.Indent));
			Assert.Equal(["One", "Two", "1. Point", "a) Sub", "Plain"], blocks.Select(x => string.Concat(x.Content.Select(c => c.Text))));
			// Run formatting survives block detection, so the italic run is still italic.
			Assert.True(blocks[4].Content[0].Italic);
		}

		[Fact]
		public async Task ImportsBlocksFromNotes()
		{
			// A null version also leaves Offset and Length null, so the second anchor carries only
			// its Saved string.
			SermonNoteAnchorDto TextRange(string version, string saved) => new()
			{
				TextRange = new SermonNoteTextRangeDto { ResourceId = "LLS:1", ResourceFullTitle = "Commentary", Offset = version == null ? null : 5, Length = version == null ? null : 9, Version = version, Saved = saved },
				PreviewRichText = "<RichText/>",
			};
			var notes = new[]
			{
				new SermonNoteDto { NoteId = "bible", Anchors = [new SermonNoteAnchorDto { Reference = new SermonNoteReferenceDto { Raw = "bible.43.3.16", Display = "John 3:16" } }] },
				new SermonNoteDto
				{
					NoteId = "word",
					Anchors = [new SermonNoteAnchorDto { Headword = new SermonNoteHeadwordDto { Text = "Grace" } }],
					Content = new SermonNoteContentDto { RichText = "<RichText><Paragraph><Run FontItalic=\"true\">Unmerited favor</Run></Paragraph></RichText>" },
				},
				new SermonNoteDto { NoteId = "range", Anchors = [TextRange("v1", null), TextRange(null, "TextRange;Version=v2")] },
				new SermonNoteDto { NoteId = "none", Anchors = [new SermonNoteAnchorDto { Reference = new SermonNoteReferenceDto { Raw = "nonsense" } }] },
			};
			var service = new NoteService();

			var result = await SermonBlockImportFromNoteUtility.ImportBlocksFromNotes(notes, service, false, new Renderer(), CancellationToken.None);

			// The note whose only anchor is the unparsable reference "nonsense" yields no entry,
			// so three of the four notes come back.
			Assert.Equal(["bible", "word", "range"], result.Select(x => x.NoteId));
			var passage = Assert.Single(result[0].Blocks);
			Assert.Equal((BlockKind.Passage, "bible.43.3.16", "John 3:16"), (BlockKindMapper.Map(passage.Kind), passage.Passage.Reference.Raw, passage.Passage.Reference.Text));

			Assert.Equal(2, result[1].Blocks.Count);
			// A headword note becomes a bold text block holding the headword, followed by blocks
			// made from the note's own rich text.
			Assert.Equal((BlockKind.Text, "Grace", true), (BlockKindMapper.Map(result[1].Blocks[0].Kind), result[1].Blocks[0].Content[0].Text, result[1].Blocks[0].Content[0].Bold));
			Assert.Equal(("Unmerited favor", true), (result[1].Blocks[1].Content[0].Text, result[1].Blocks[1].Content[0].Italic));

			// Both text-range anchors are fetched in one batch call of two, not in one call each.
			Assert.Equal([2], service.BatchSizes);
			// The first anchor supplies its version directly. The second has none, and v2 is read
			// from its Saved value "TextRange;Version=v2".
			Assert.Equal(["v1", "v2"], result[2].Blocks.Select(x => x.Clipping.Resource.Version));
			var clipping = result[2].Blocks[0];
			Assert.Equal(BlockKind.Clipping, BlockKindMapper.Map(clipping.Kind));
			// The resource id and title come from the anchor; the clipping title comes from the
			// ContentsEntryTitle returned by the service.
			Assert.Equal(("LLS:1", "Commentary", "Entry"), (clipping.Clipping.Resource.Id, clipping.Clipping.Resource.Title, clipping.Clipping.Title));
			Assert.Equal(("pos", "saved"), (clipping.Clipping.TextRange.Position, clipping.Clipping.TextRange.Saved));
			// The footnote marked IsCitation is dropped while the other footnote's text is kept,
			// leaving one content item for the paragraph.
			Assert.Equal("First sentence. Is it \"second\"? Third! Kept.", Assert.Single(clipping.Content).Text);
			// The slide text puts each sentence on its own, separated by blank lines. It splits
			// after ".", "?" and "!", including a "?" that follows a closing quote.
			Assert.Equal("First sentence.\n\nIs it \"second\"?\n\nThird!\n\nKept.", clipping.Clipping.SlideText);
		}

		sealed class Renderer : IDataTypeRenderer
		{
			/// <summary>
			/// Wrapping the raw reference in brackets makes rendered text easy to recognize in
			/// assertions.
			/// </summary>
			public Task<string> RenderReference(string reference, string language, CancellationToken cancellationToken) => Task.FromResult("[" + reference + "]");
		}

		sealed class NoteService : ISermonBlockImportFromNoteService
		{
			public List<int> BatchSizes { get; } = [];

			public RichTextSerializer GetRichTextSerializer() => RichTextSerializer.Default;

			public Task<ReadOnlyCollection<ContentForTextRange>> GetContentForTextRangeAnchorBatchAsync(IReadOnlyList<SermonNoteAnchorDto> anchors, CancellationToken cancellationToken)
			{
				BatchSizes.Add(anchors.Count);
				var content = new ContentForTextRange
				{
					TextRange = new SermonTextRangeDto { Position = "pos", Saved = "saved" },
					ContentsEntryTitle = "Entry",
					RichTextContent = RichTextSerializer.Default.ReadRichTextFromXml("<RichText><Paragraph><Run>First sentence.</Run><Footnote IsCitation=\"true\"><Run>[1]</Run></Footnote>" +
						"<Run> Is it \"second\"? Third!</Run><Footnote><Run> Kept.</Run></Footnote></Paragraph></RichText>"),
				};
				// Every anchor in the batch gets the same content, one entry per anchor, so the
				// result count matches the request.
				return Task.FromResult(anchors.Select(x => content).ToList().AsReadOnly());
			}
		}
	}
}
