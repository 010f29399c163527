/*
 * Converts references and rich text into sermon block DTOs. ImportBlockFromReference makes a
 * passage block for Bible references and a linked text block for anything else.
 * ImportBlocksFromRichText groups each element's ancestry chain under its nearest paragraph. It
 * ranks the distinct left margins to derive indentation levels, then chooses a block kind from
 * either a typed list marker or the enclosing list's kind. In paragraphs that look like lists,
 * tabs are dropped except the one after the marker, which becomes a space.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Libronix.DataTypes;
using Libronix.DataTypes.Bible;
using Libronix.RichText;
using Libronix.Utility;
using Lorvinix.SermonWriterApi.Client.Dtos;

namespace Lorvinix.SermonWriterApi.Client.Import
{
	public static class SermonBlockImportUtility
	{
		/// <summary>
		/// Only a BibleReference yields a passage block. Every other reference type becomes one
		/// text item that shows displayText and links the saved reference.
		/// </summary>
		public static SermonBlockDto ImportBlockFromReference(DataTypeReference reference, string displayText, bool generateBlockIds)
		{
			if (reference is BibleReference)
			{
				return new SermonBlockDto
				{
					Id = generateBlockIds ? SermonBlockUtility.GenerateId() : null,
					Kind = BlockKindMapper.Map(BlockKind.Passage),
					Passage = new SermonPassageDto
					{
						Reference = new SermonReferenceDto
						{
							Raw = reference.SaveToString(),
							Text = displayText,
						},
					},
				};
			}

			return new SermonBlockDto
			{
				Id = generateBlockIds ? SermonBlockUtility.GenerateId() : null,
				Kind = BlockKindMapper.Map(BlockKind.Text),
				Content = new[]
				{
					new SermonBlockContentItemDto
					{
						Text = displayText,
						Reference = new SermonReferenceDto { Raw = reference.SaveToString(), Text = displayText },
					}
				}.AsReadOnly(),
			};
		}

		public static async Task<IEnumerable<SermonBlockDto>> ImportBlocksFromRichText(IEnumerable<RichTextElement> elements,
			bool generateBlockIds, IDataTypeRenderer dataTypeRenderer, CancellationToken cancellationToken)
		{
			var blocks = new List<SermonBlockDto>();
			// Each element comes with its ancestry, element first. Consecutive chains sharing the
			// same first paragraph ancestor form one group, and chains with no paragraph ancestor
			// are discarded.
			List<IGrouping<RichTextParagraph, ReadOnlyCollection<RichTextElement>>> groups = elements.EnumerateWithAncestry()
				.Select(x => x.ToList().AsReadOnly())
				.GroupConsecutiveBy(x => x.OfType<RichTextParagraph>().FirstOrDefault()).Where(x => x.Key != null).ToList();
			// A margin's index in this ascending list is its base level; for example, margins 0,
			// 18 and 36 give levels 0, 1 and 2. Lookup below uses exact double equality.
			var indentationMargins = groups.Select(GetListItemIndentation).Distinct().Order().ToList(); // List of IEEE floats.
			foreach (var paragraphGroup in groups)
			{
				double indentation = GetListItemIndentation(paragraphGroup);
				bool itemLooksLikeList = LooksLikeListItem(paragraphGroup);
				// -1 marks an unindented, non-list-looking paragraph, so that one enclosing list
				// item brings it to level 0.
				int level = -1;

				IEnumerable<ReadOnlyCollection<RichTextElement>> richTextElements = paragraphGroup;
				RichTextListKind? listKind = paragraphGroup.LastOrDefault()?.OfType<RichTextList>().FirstOrDefault()?.Kind;
				if (itemLooksLikeList || indentation != 0)
				{
					level = indentationMargins.FindIndex(x => x == indentation);
					richTextElements = FilterListRichTextWithAncestry(paragraphGroup);
				}

				// Each list item in the ancestry of the paragraph's last chain adds one level.
				// Example: margin index 1 inside two nested items gives level 3, which maps to
				// Indented3 when the text looks like a list. A plain paragraph in one bulleted
				// item gives level 0 and BulletedList.
				int itemCount = paragraphGroup.LastOrDefault()?.Count(r => r is RichTextListItem) ?? 0;
				level += itemCount;

				// A typed marker selects an Indented kind by level, with levels beyond 4 falling
				// back to Text. Otherwise the real list kind selects bulleted or numbered, or Text
				// outside any list. The Indent below clamps the -1 level to zero.
				BlockKind kind = itemLooksLikeList ? MapIndentationLevelToBlockKind(level) : MapListKindToBlockKind(listKind);
				blocks.Add(new SermonBlockDto
				{
					Id = generateBlockIds ? SermonBlockUtility.GenerateId() : null,
					Kind = BlockKindMapper.Map(kind),
					Content = await SermonBlockUtility.CreateContentFromRichTextWithAncestry(richTextElements, dataTypeRenderer, cancellationToken).ConfigureAwait(false),
					Indent = level > 0 ? level : 0,
				});
			}

			return blocks;
		}

		/// <summary>
		/// Lazily yields the chains unchanged with one exception. When the paragraph's first run
		/// starts with a list marker, the next tab chain is replaced by a single-space run that
		/// keeps the rest of that tab's ancestry. Every other tab chain is dropped.
		/// </summary>
		private static IEnumerable<ReadOnlyCollection<RichTextElement>> FilterListRichTextWithAncestry(IEnumerable<ReadOnlyCollection<RichTextElement>> paragraphGroup)
		{
			bool hasSeenRun = false;
			bool replaceTab = false;
			foreach (ReadOnlyCollection<RichTextElement> richTextElementAncestry in paragraphGroup)
			{
				RichTextElement foundOn = richTextElementAncestry[0];
				if (foundOn is RichTextTab)
				{
					if (replaceTab)
					{
						replaceTab = false;

						// Replace the first tab (a list-like pattern was matched).
						var updated = new List<RichTextElement> { new RichTextRun { Text = " " } };
						updated.AddRange(richTextElementAncestry.Skip(1));
						yield return updated.AsReadOnly();
					}
				}
				else if (foundOn is RichTextRun run && !hasSeenRun)
				{
					hasSeenRun = true;
					if (s_listItemRegex.IsMatch(run.Text))
						replaceTab = true;

					// The tab will happen later (this run is the one in question), or we bypassed.
					yield return richTextElementAncestry;
				}
				else
				{
					// Carried along the rest of the ancestry of this Run.
					yield return richTextElementAncestry;
				}
			}
		}

		private static BlockKind MapIndentationLevelToBlockKind(int level) => level switch
		{
			0 => BlockKind.Indented0,
			1 => BlockKind.Indented1,
			2 => BlockKind.Indented2,
			3 => BlockKind.Indented3,
			4 => BlockKind.Indented4,
			_ => BlockKind.Text,
		};

		private static BlockKind MapListKindToBlockKind(RichTextListKind? kind) => kind switch
		{
			RichTextListKind.Bulleted => BlockKind.BulletedList,
			RichTextListKind.Ordered => BlockKind.NumberedList,
			_ => BlockKind.Text,
		};

		/// <summary>
		/// Only a RichTextFrameThickness margin contributes its left value; any other margin counts
		/// as 0.
		/// </summary>
		private static double GetListItemIndentation(IGrouping<RichTextParagraph, ReadOnlyCollection<RichTextElement>> paragraphGroup)
		{
			if (paragraphGroup.Key.Margin is RichTextFrameThickness frameThickness)
				return frameThickness.Left;
			return 0;
		}

		/// <summary>
		/// Only the first run's text is tested; tabs and other elements before it are passed over.
		/// A paragraph with no run is not a list item.
		/// </summary>
		private static bool LooksLikeListItem(IGrouping<RichTextParagraph, ReadOnlyCollection<RichTextElement>> paragraphGroup)
		{
			foreach (ReadOnlyCollection<RichTextElement> richTextElementAncestry in paragraphGroup)
			{
				RichTextElement foundOn = richTextElementAncestry[0];
				if (foundOn is RichTextTab)
				{
					// Skip to next ancestry.
				}
				else if (foundOn is RichTextRun run)
				{
					return s_listItemRegex.IsMatch(run.Text);
				}
			}

			return false;
		}

		/// <summary>
		/// Anchored at the start: one to four digits or word characters, then "." or ")", then
		/// optional whitespace. "12) " and "iv." match, but "Chapter." does not, because the dot
		/// comes after more than four characters.
		/// </summary>
		private static readonly Regex s_listItemRegex = new Regex(@"^((?:\d|\w){1,4}[.)]\s?)", RegexOptions.Compiled | RegexOptions.CultureInvariant);
	}
}
