/*
 * Converts a .docx package into a SermonDocumentDto. Both public overloads validate their input,
 * open a stream over a byte array or a file, and pass it to the private stream overload. That
 * overload picks a title and turns every paragraph into a paragraph block of text runs. Bold,
 * underline and italic for each run are resolved through the two GetFormattingOptions helpers:
 * direct run formatting wins over the run style, and the run style wins over the paragraph style.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Lorvinix.SermonWriterApi.Client.Dtos;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Libronix.Utility;

namespace Lorvinix.SermonWriterApi.Client.Import.Word
{
    public static class WordImporter
    {
        /// <summary>
        /// An empty name throws ArgumentNullException, just like null. A zero-length array throws
        /// InvalidDataException before any parsing. The stream is disposed only after the import
        /// returns.
        /// </summary>
        public static SermonDocumentDto ImportSermon(string fileName, byte[] docxFile)
        {
            if (string.IsNullOrEmpty(fileName)) throw new ArgumentNullException(nameof(fileName));
            if (docxFile == null) throw new ArgumentNullException(nameof(docxFile));
            if (docxFile.Length == 0) throw new InvalidDataException($"{nameof(docxFile)} cannot be empty.");

            using (var stream = new MemoryStream(docxFile))
            {
                return ImportSermon(fileName, stream);
            }
        }

        /// <summary>
        /// The full path is passed on as the name, and the private overload strips its folder and
        /// extension. The file is opened read-only.
        /// </summary>
        public static SermonDocumentDto ImportSermon(string pathToDocxFile)
        {
            if (string.IsNullOrEmpty(pathToDocxFile)) throw new ArgumentNullException(nameof(pathToDocxFile));
            if (!File.Exists(pathToDocxFile)) throw new FileNotFoundException($"Docx file \"{pathToDocxFile}\" not found.");

            using (var file = new FileStream(pathToDocxFile, FileMode.Open, FileAccess.Read))
            {
                return ImportSermon(pathToDocxFile, file);
            }
        }

        /// <summary>
        /// The file name only supplies a fallback title: Sermons/Easter.docx gives Easter, which is
        /// replaced below if a Title or Heading1 paragraph exists.
        /// </summary>
        private static SermonDocumentDto ImportSermon(string fileName, Stream docStream)
        {
            if (docStream == null) throw new ArgumentNullException(nameof(docStream));

            var document = new SermonDocumentDto
            {
                Title = Path.GetFileNameWithoutExtension(fileName)
            };
            using (var doc = WordprocessingDocument.Open(docStream, false))
            {
                // Only the first such paragraph is used. It is still converted into a block below,
                // so its text appears both as the title and as content.
                var title = doc.MainDocumentPart.Document.Body.Descendants<Paragraph>().FirstOrDefault(x => x.ParagraphProperties?.ParagraphStyleId?.Val == "Title" || x.ParagraphProperties?.ParagraphStyleId?.Val == "Heading1");
                if (title != null)
                {
                    document.Title = title.InnerText;
                }
                document.Content = new SermonContentDto
                {
                    Import = true,
                    Info = new SermonInfoDto()
                };
                var stylesPart = doc.MainDocumentPart.StyleDefinitionsPart;
                // Styles are keyed by StyleId so the ids that paragraphs and runs reference can be
                // looked up. With no styles part this is null, and every lookup yields null.
                // ToDictionary throws if two styles share an id.
                var styles = stylesPart?.Styles?.Descendants<Style>()?.ToDictionary(x => x.StyleId, x => x);
                // Descendants returns every paragraph under the body, including those in tables.
                // Each one becomes a paragraph block with a fresh id, in document order.
                document.Content.Blocks = doc.MainDocumentPart.Document.Body.Descendants<Paragraph>().Select(paragraph =>
                {
                    var paragraphStyle = paragraph.ParagraphProperties?.ParagraphStyleId?.Val;
                    var paragraphStyleDefinition = paragraphStyle != null ? styles?.GetValueOrDefault(paragraphStyle) : null;
                    // No style id, an unknown id, or a style without run properties all give null
                    // here, so the run chain falls through.
                    var paragraphStyleFormattingOptions = GetFormattingOptions(paragraphStyleDefinition);

                    return new SermonBlockDto
                    {
                        Id = SermonBlockUtility.GenerateId(),
                        Kind = BlockKindMapper.Map(BlockKind.Paragraph),
                        Content = paragraph.Descendants<Run>().Select(run =>
                        {
                            var runProperties = run.RunProperties;
                            var runStyle = runProperties?.RunStyle?.Val;
                            var runStyleDefinition = runStyle != null ? styles?.GetValueOrDefault(runStyle) : null;
                            var runStyleFormattingOptions = GetFormattingOptions(runStyleDefinition);
                            // Manual formattings overrule run style overrules paragraph style.
                            var runFormattingOptions = GetFormattingOptions(runProperties);
                            // Each flag takes the first non-null of run, run style and paragraph
                            // style, else false. Example: a run with no Bold element, a run style
                            // setting Bold, and a paragraph style clearing it ends up bold.
                            return new SermonBlockContentItemDto
                            {
                                Bold = runFormattingOptions?.Bold ?? runStyleFormattingOptions?.Bold ?? paragraphStyleFormattingOptions?.Bold ?? false,
                                Underline = runFormattingOptions?.Underline ?? runStyleFormattingOptions?.Underline ?? paragraphStyleFormattingOptions?.Underline ?? false,
                                Italic = runFormattingOptions?.Italic ?? runStyleFormattingOptions?.Italic ?? paragraphStyleFormattingOptions?.Italic ?? false,
                                Text = run.InnerText
                            };
                        }).ToReadOnlyCollection()
                    };
                }).ToReadOnlyCollection();
            }
            return document;
        }

        /// <summary>
        /// Reads only the run properties stored on this style itself; a null style or one without
        /// run properties returns null. A present element counts as on unless its value says
        /// otherwise. Bold with no value is true, and Underline is true for any value except None,
        /// including no value.
        /// </summary>
        private static FormattingOptions GetFormattingOptions(Style style)
        {
            var styleRunProperties = style?.StyleRunProperties;
            if (styleRunProperties != null)
            {
                return new FormattingOptions
                {
                    Bold = styleRunProperties?.Bold != null ? styleRunProperties?.Bold?.Val?.Value ?? true : (bool?) null,
                    Underline = styleRunProperties?.Underline != null ? styleRunProperties?.Underline?.Val?.Value != UnderlineValues.None : (bool?) null,
                    Italic = styleRunProperties?.Italic != null ? styleRunProperties?.Italic?.Val?.Value ?? true : (bool?) null,
                };
            }
            return null;
        }

        /// <summary>
        /// Applies the same rules to direct run formatting. RunProperties without any of the three
        /// elements still returns an object, but its null values let the chain fall through.
        /// </summary>
        private static FormattingOptions GetFormattingOptions(RunProperties runProperties)
        {
            if (runProperties != null)
            {
                return new FormattingOptions
                {
                    Bold = runProperties?.Bold != null ? runProperties?.Bold?.Val?.Value ?? true : (bool?) null,
                    Underline = runProperties?.Underline != null ? runProperties?.Underline?.Val?.Value != UnderlineValues.None : (bool?) null,
                    Italic = runProperties?.Italic != null ? runProperties?.Italic?.Val?.Value ?? true : (bool?) null,
                };
            }
            return null;
        }

        /// <summary>
        /// Null means this level did not set the flag, which is what lets the ?? chains defer to
        /// the next level. False means explicitly off.
        /// </summary>
        private class FormattingOptions
        {
            public bool? Bold { get; set; }
            public bool? Underline { get; set; }
            public bool? Italic { get; set; }
        }
    }
}
