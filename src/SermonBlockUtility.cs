/*
 * Converts sermon block DTOs to rich-text element lists and back. ConvertBlocksToRichText wraps
 * each block in a paragraph and delegates to ConvertContentToRichText. For each content item, that
 * method emits an optional highlight span, an optional reference, the run, then matching end
 * elements. The reverse path enumerates elements with their ancestry, groups them by enclosing
 * paragraph into blocks, and builds one content item per run from the first formatting found in
 * its ancestry, awaiting the renderer for reference text. Private mappers translate between the
 * DTO's string codes and rich-text enums, highlight parameter strings, colors and font sizes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Libronix.DataTypes;
using Libronix.DataTypes.RichText;
using Libronix.Globalization;
using Libronix.RichText;
using Libronix.Utility;
using Lorvinix.SermonWriterApi.Client.Dtos;

namespace Lorvinix.SermonWriterApi.Client
{
    public static class SermonBlockUtility
    {
        /// <summary>
        /// Named style written on blank runs in NamedStyle mode, and the only marker
        /// CreateContentFromRichTextWithAncestry reads back as Blank.
        /// </summary>
        const string c_blankNamedStyle = "Blank";
        /// <summary>
        /// Name that MapHighlight writes first when serializing and requires under the empty key
        /// when parsing, so only highlight styles turn back into SpeakerHighlightDto.
        /// </summary>
        const string c_highlightNamedStyle = "Highlight";

        /// <summary>
        /// Each call returns a new id: the letter b followed by the lowercase, dash-free text of a
        /// fresh Guid.
        /// </summary>
        public static string GenerateId()
        {
            return $"b{GuidUtility.ToLowerNoDashString(Guid.NewGuid())}";
        }

        /// <summary>
        /// Blanks and highlights become named styles; the base size of 14 matters only in
        /// SurfaceText mode, where highlights scale it.
        /// </summary>
        public static ReadOnlyCollection<RichTextElement> ConvertContentToRichText(IEnumerable<SermonBlockContentItemDto> contentItems)
        {
            return ConvertContentToRichText(contentItems, SermonBlankRendering.NamedStyle, SermonHighlightRendering.NamedStyle, 14);
        }

        /// <summary>
        /// For each item it emits highlight span, reference, run, end reference, end highlight, so
        /// the run nests inside the reference and that inside the highlight; a null sequence yields
        /// an empty list.
        /// </summary>
        public static ReadOnlyCollection<RichTextElement> ConvertContentToRichText(IEnumerable<SermonBlockContentItemDto> contentItems,
                                                                                   SermonBlankRendering blankRendering,
                                                                                   SermonHighlightRendering highlightRendering,
                                                                                   double fontSize)
        {
            var result = new List<RichTextElement>();
            foreach (var contentItem in contentItems.EmptyIfNull())
            {
                var highlight = contentItem.Highlight;
                // Set only in SurfaceText mode, where any non-empty StrokeKind is expressed by
                // underlining the run below.
                var hasHighlightFontDecoration = false;
                if (highlight != null)
                {
                    var highlightElement = new RichTextSpan();
                    // Only NamedStyle mode stores the whole highlight as a parameter string, which
                    // is the form the reverse path parses; SurfaceText settings are not read back.
                    if (highlightRendering == SermonHighlightRendering.NamedStyle)
                    {
                        highlightElement.NamedStyle = MapHighlight(highlight);
                    }
                    else if (highlightRendering == SermonHighlightRendering.SurfaceText)
                    {
                        hasHighlightFontDecoration = !highlight.StrokeKind.IsNullOrEmpty();
                        // Example: with fontSize 14, TextSize l gives 18.62 and xs gives 11.2,
                        // while an unknown or missing size returns 14, so FontSize stays unset.
                        var newFontSize = MapFontSize(fontSize, highlight.TextSize);
                        if (newFontSize != fontSize)
                            highlightElement.FontSize = newFontSize;
                        highlightElement.BackgroundColor = MapBackgroundColor(highlight.BackgroundColor);
                        highlightElement.FontColor = MapFontColor(highlight.TextColor);
                    }
                    result.Add(highlightElement);
                }

                var reference = contentItem.Reference?.Raw;
                // An unparsable raw reference gives null, so the item's text is still emitted but
                // without a reference wrapper.
                var referenceDataType = reference != null ? DataTypeUtility.TryLoadReference(reference) : null;
                if (referenceDataType != null)
                {
                    result.Add(new RichTextReference()
                    {
                        IsLink = true,
                        Reference = referenceDataType,
                    });
                }

                // Flags are null rather than false when off, so unset formatting leaves the run's
                // properties unspecified.
                var runElement = new RichTextRun()
                {
                    Text = contentItem.Text,
                    FontBold = contentItem.Bold ? (bool?) true : null,
                    FontItalic = contentItem.Italic ? (bool?) true : null,
                    HasUnderline = (contentItem.Underline || hasHighlightFontDecoration) ? (bool?) true : null,
                    FontCapitals = MapFontCapitals(contentItem.FontCapitals),
                    FontVariant = MapFontVariant(contentItem.FontVariant),
                    NamedStyle = contentItem.Blank && blankRendering == SermonBlankRendering.NamedStyle ? c_blankNamedStyle : null,
                };
                // In the other modes the blank is drawn as underlined text. HideAnswers replaces
                // each character with three no-break spaces, so a 4-character answer becomes 12.
                // Otherwise the answer is padded with one no-break space on each side. Null text
                // counts as empty.
                if (contentItem.Blank && blankRendering != SermonBlankRendering.NamedStyle)
                {
                    var text = runElement.Text ?? "";
                    runElement.Text = blankRendering == SermonBlankRendering.HideAnswers ? new string('\u00A0', text.Length * 3) : "\u00A0" + text + "\u00A0";
                    runElement.HasUnderline = true;
                }
                result.Add(runElement);
                // End elements close in reverse order of opening: reference first, then highlight.
                if (referenceDataType != null)
                    result.Add(new RichTextEndElement());
                if (highlight != null)
                    result.Add(new RichTextEndElement());
            }
            return result.AsReadOnly();
        }

        /// <summary>
        /// Flattens the elements with their ancestry and converts every run, whether or not it sits
        /// inside a paragraph.
        /// </summary>
        public static Task<ReadOnlyCollection<SermonBlockContentItemDto>> CreateContentFromRichText(IEnumerable<RichTextElement> elements,
                                                                                                    IDataTypeRenderer dataTypeRenderer,
                                                                                                    CancellationToken cancellationToken)
        {
            return CreateContentFromRichTextWithAncestry(elements.EnumerateWithAncestry(), dataTypeRenderer, cancellationToken);
        }

        /// <summary>
        /// Uses the default rendering overload, so each block becomes paragraph, content elements,
        /// end element.
        /// </summary>
        public static ReadOnlyCollection<RichTextElement> ConvertBlocksToRichText(IEnumerable<SermonBlockDto> blocks)
        {
            var result = new List<RichTextElement>();
            foreach (var block in blocks)
            {
                result.Add(new RichTextParagraph());
                result.AddRange(ConvertContentToRichText(block.Content));
                result.Add(new RichTextEndElement());
            }
            return result.AsReadOnly();
        }

        public static async Task<ReadOnlyCollection<SermonBlockDto>> CreateBlocksFromRichText(IEnumerable<RichTextElement> elements,
                                                                                              IDataTypeRenderer dataTypeRenderer,
                                                                                              CancellationToken cancellationToken)
        {
            var result = new List<SermonBlockDto>();
            // Each element's ancestry is materialized into a list, then adjacent lists whose first
            // RichTextParagraph is the same are grouped together.
            foreach (var grouping in elements.EnumerateWithAncestry().Select(x => x.ToList().AsReadOnly()).GroupConsecutiveBy(x => x.OfType<RichTextParagraph>().FirstOrDefault()))
            {
                var paragraph = grouping.Key;
                // Groups with no enclosing paragraph are skipped, so runs outside paragraphs
                // produce no block.
                if (paragraph != null)
                {
                    // Every produced block is a text block with a freshly generated id, whatever
                    // the source paragraph held.
                    result.Add(new SermonBlockDto()
                    {
                        Id = GenerateId(),
                        Kind = BlockKindMapper.Map(BlockKind.Text),
                        Content = await CreateContentFromRichTextWithAncestry(grouping, dataTypeRenderer, cancellationToken).ConfigureAwait(false),
                    });
                }
            }
            return result.AsReadOnly();
        }

        /// <summary>
        /// Builds one content item per run, taking ancestry[0] as the element. Each property comes
        /// from the first non-null value among the RichTextContent entries in ancestry order.
        /// </summary>
        public static async Task<ReadOnlyCollection<SermonBlockContentItemDto>> CreateContentFromRichTextWithAncestry(IEnumerable<ReadOnlyCollection<RichTextElement>> elementsWithAncestry,
                                                                                                                      IDataTypeRenderer dataTypeRenderer,
                                                                                                                      CancellationToken cancellationToken)
        {
            var contentItems = new List<SermonBlockContentItemDto>();
            foreach (var ancestry in elementsWithAncestry)
            {
                // Spans, references and paragraphs become no items of their own; they contribute
                // only through the ancestry of runs.
                var runElement = ancestry[0] as RichTextRun;
                if (runElement != null)
                {
                    // The language of the first content that has one is handed to RenderReference
                    // for this run's reference.
                    var language = ancestry.OfType<RichTextContent>().Select(x => x.Language?.FullName).WhereNotNull().FirstOrDefault();
                    var reference = ancestry.OfType<RichTextReference>().Select(x => x.Reference).WhereNotNull().FirstOrDefault();
                    contentItems.Add(new SermonBlockContentItemDto()
                    {
                        Text = runElement.Text,
                        Bold = ancestry.OfType<RichTextContent>().Select(x => x.FontBold).WhereNotNull().FirstOrDefault(),
                        Italic = ancestry.OfType<RichTextContent>().Select(x => x.FontItalic).WhereNotNull().FirstOrDefault(),
                        Underline = ancestry.OfType<RichTextContent>().Select(x => x.HasUnderline).WhereNotNull().FirstOrDefault(),
                        FontCapitals = MapFontCapitals(ancestry.OfType<RichTextContent>().Select(x => x.FontCapitals).Where(x => x.HasValue).FirstOrDefault()),
                        FontVariant = MapFontVariant(ancestry.OfType<RichTextContent>().Select(x => x.FontVariant).Where(x => x.HasValue).FirstOrDefault()),
                        Reference = reference == null ? null : new SermonReferenceDto()
                        {
                            Raw = reference.SaveToString(),
                            Text = await dataTypeRenderer.RenderReference(reference.SaveToString(), language, cancellationToken).ConfigureAwait(false),
                        },
                        Highlight = ancestry.OfType<RichTextContent>().Select(x => MapHighlight(x.NamedStyle)).WhereNotNull().FirstOrDefault(),
                        Blank = ancestry.OfType<RichTextContent>().Any(x => x.NamedStyle == c_blankNamedStyle),
                    });
                }
            }
            return contentItems.AsReadOnly();
        }

        /// <summary>
        /// Parses the DTO code: normal maps to Unspecified, and null or unknown codes give null,
        /// leaving capitals unset.
        /// </summary>
        static RichTextFontCapitals? MapFontCapitals(string fontCapitals)
        {
            switch (fontCapitals)
            {
                case "allCaps":
                    return RichTextFontCapitals.AllCaps;
                case "allSmallCaps":
                    return RichTextFontCapitals.AllSmallCaps;
                case "smallCaps":
                    return RichTextFontCapitals.SmallCaps;
                case "normal":
                    return RichTextFontCapitals.Unspecified;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Any other enum value, or no value, yields null so the DTO omits the setting.
        /// </summary>
        static string MapFontCapitals(RichTextFontCapitals? fontCapitals)
        {
            if (fontCapitals.HasValue)
            {
                switch (fontCapitals.GetValueOrDefault())
                {
                    case RichTextFontCapitals.AllCaps:
                        return "allCaps";
                    case RichTextFontCapitals.AllSmallCaps:
                        return "allSmallCaps";
                    case RichTextFontCapitals.SmallCaps:
                        return "smallCaps";
                    case RichTextFontCapitals.Unspecified:
                        return "normal";
                }
            }
            return null;
        }

        /// <summary>
        /// Parses the DTO code: normal maps to Unspecified, and null or unknown codes give null,
        /// leaving the variant unset.
        /// </summary>
        static RichTextFontVariant? MapFontVariant(string fontVariant)
        {
            switch (fontVariant)
            {
                case "superscript":
                    return RichTextFontVariant.Superscript;
                case "subscript":
                    return RichTextFontVariant.Subscript;
                case "normal":
                    return RichTextFontVariant.Unspecified;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Any other enum value, or no value, yields null so the DTO omits the setting.
        /// </summary>
        static string MapFontVariant(RichTextFontVariant? fontVariant)
        {
            if (fontVariant.HasValue)
            {
                switch (fontVariant.GetValueOrDefault())
                {
                    case RichTextFontVariant.Superscript:
                        return "superscript";
                    case RichTextFontVariant.Subscript:
                        return "subscript";
                    case RichTextFontVariant.Unspecified:
                        return "normal";
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null for null input or when the empty-key entry is not Highlight, so Blank and
        /// other styles yield no highlight. Missing keys take the dictionary's default value.
        /// </summary>
        static SpeakerHighlightDto MapHighlight(string highlight)
        {
            if (highlight == null)
                return null;
            var dictionary = new ParametersDictionary(highlight);
            if (dictionary[""] != c_highlightNamedStyle)
                return null;
            return new SpeakerHighlightDto()
            {
                TextSize = dictionary.GetValueOrDefault("TextSize"),
                TextColor = dictionary.GetValueOrDefault("TextColor"),
                StrokeKind = dictionary.GetValueOrDefault("StrokeKind"),
                StrokeColor = dictionary.GetValueOrDefault("StrokeColor"),
                BackgroundColor = dictionary.GetValueOrDefault("BackgroundColor"),
            };
        }

        /// <summary>
        /// Serializes all five settings after the Highlight name, which is the form the parser
        /// above accepts.
        /// </summary>
        static string MapHighlight(SpeakerHighlightDto highlight)
        {
            if (highlight == null)
                return null;
            return new ParametersDictionary(c_highlightNamedStyle, "TextSize", highlight.TextSize, "TextColor", highlight.TextColor, "StrokeKind", highlight.StrokeKind, "StrokeColor", highlight.StrokeColor, "BackgroundColor", highlight.BackgroundColor).ToString();
        }

        /// <summary>
        /// Maps foreground color codes to fixed RGB colors; any other code yields null, leaving
        /// FontColor unset.
        /// </summary>
        static Color32? MapFontColor(string color)
        {
            switch (color)
            {
                case "fg-color-1": return Color32.FromRgb(0, 0, 0);
                case "fg-color-2": return Color32.FromRgb(166, 0, 0);
                case "fg-color-3": return Color32.FromRgb(166, 93, 0);
                case "fg-color-4": return Color32.FromRgb(153, 154, 0);
                case "fg-color-5": return Color32.FromRgb(0, 128, 1);
                case "fg-color-6": return Color32.FromRgb(0, 96, 165);
                case "fg-color-7": return Color32.FromRgb(79, 33, 132);
                case "fg-color-8": return Color32.FromRgb(100, 0, 70);
            }
            return null;
        }

        /// <summary>
        /// Background codes map to colors with alpha 128, except bg-color-1, whose alpha is 255.
        /// Unknown codes yield null.
        /// </summary>
        static Color32? MapBackgroundColor(string color)
        {
            switch (color)
            {
                case "bg-color-1": return Color32.FromArgb(255, 255, 255, 255);
                case "bg-color-2": return Color32.FromArgb(128, 255, 159, 159);
                case "bg-color-3": return Color32.FromArgb(128, 255, 178, 127);
                case "bg-color-4": return Color32.FromArgb(128, 255, 235, 180);
                case "bg-color-5": return Color32.FromArgb(128, 214, 234, 173);
                case "bg-color-6": return Color32.FromArgb(128, 197, 219, 243);
                case "bg-color-7": return Color32.FromArgb(128, 194, 206, 250);
                case "bg-color-8": return Color32.FromArgb(128, 236, 168, 192);
            }
            return null;
        }

        /// <summary>
        /// Scales the base size by the TextSize code: xs and s both give 0.8 times, while l, xl and
        /// 2xl give 1.33, 1.66 and 2 times. Null or unknown codes return the size unchanged; for
        /// example, base 14 with xl gives 23.24.
        /// </summary>
        static double MapFontSize(double originalFontSize, string setting)
        {
            switch (setting)
            {
                case "xs":
                case "s":
                    return originalFontSize * 0.8;
                case "l":
                    return originalFontSize * 1.33;
                case "xl":
                    return originalFontSize * 1.66;
                case "2xl":
                    return originalFontSize * 2;
            }
            return originalFontSize;
        }
    }
}
