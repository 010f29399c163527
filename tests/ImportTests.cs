/*
 * Covers three import paths. Word packages are built in memory with the OpenXml SDK and passed to
 * WordImporter, once as bytes and once as a file path. CSV text is parsed against a localized
 * header. CSV messages are rendered as display strings. Docx, Para and R build the packages, and
 * Blocks flattens the imported blocks into one "text/flags" string, so a single assertion checks
 * every run's formatting. Rezip rewrites a package's zip headers as a different writer would, so
 * the importer is checked against an archive it did not produce the usual way.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Libronix.Globalization;
using Lorvinix.SermonWriterApi.Client.Dtos;
using Lorvinix.SermonWriterApi.Client.Import;
using Lorvinix.SermonWriterApi.Client.Import.Word;
using Xunit;

namespace Lorvinix.SermonWriterApi.Client.Tests
{
	public class ImportTests
	{
		static readonly Culture English = new Culture("en-US");

		// Heading1 is bold; Quote is italic and underlined; the run style Strong is bold and not italic.
		static byte[] Docx(params Paragraph[] paragraphs)
		{
			using var stream = new MemoryStream();
			// The document is disposed before ToArray runs, because disposing writes the package
			// parts into the stream; reading the stream any earlier would give an incomplete zip.
			using (var doc = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document))
			{
				var main = doc.AddMainDocumentPart();
				// The styles give runs inherited formatting. Because Strong explicitly sets italic
				// off, a run styled Strong inside a Quote paragraph loses the Quote's italic but
				// keeps its underline.
				main.AddNewPart<StyleDefinitionsPart>().Styles = new Styles(
					Style("Heading1", StyleValues.Paragraph, new Bold()),
					Style("Quote", StyleValues.Paragraph, new Italic(), new Underline { Val = UnderlineValues.Single }),
					Style("Strong", StyleValues.Character, new Bold(), new Italic { Val = false }));
				main.Document = new Document(new Body(paragraphs));
			}
			return stream.ToArray();
		}

		static Style Style(string id, StyleValues type, params OpenXmlElement[] runProperties) =>
			new Style(new StyleRunProperties(runProperties)) { StyleId = id, Type = type };

		/// <summary>
		/// A null style gives a bare paragraph. Otherwise ParagraphProperties is placed ahead of
		/// the runs, because it has to be the paragraph's first child.
		/// </summary>
		static Paragraph Para(string style, params Run[] runs) => style == null ? new Paragraph(runs)
			: new Paragraph(new OpenXmlElement[] { new ParagraphProperties(new ParagraphStyleId { Val = style }) }.Concat(runs));

		/// <summary>
		/// Direct properties go in RunProperties ahead of the Text, so they override whatever the
		/// paragraph style or run style supplies.
		/// </summary>
		static Run R(string text, params OpenXmlElement[] properties) => new Run(new RunProperties(properties), new Text(text));

		/// <summary>
		/// Blocks are joined with "|" and items within a block with a space. Each item is written
		/// as its text, a slash, then B, I, U for bold, italic and underline in that fixed order; a
		/// bold underlined "a" prints as "a/BU".
		/// </summary>
		static string Blocks(SermonDocumentDto sermon) => string.Join("|", sermon.Content.Blocks.Select(block =>
			string.Join(" ", block.Content.Select(x => $"{x.Text}/{(x.Bold ? "B" : "")}{(x.Italic ? "I" : "")}{(x.Underline ? "U" : "")}"))));

		[Fact]
		public void WordImportReadsHeadingAndFormattingFromBytesAndFromPath()
		{
			// The four paragraphs cover no style, a paragraph style alone, a paragraph style
			// combined with a run style plus direct overrides, and direct formatting alone.
			var bytes = Docx(
				Para(null, R("Intro")),
				Para("Heading1", R("Grace")),
				Para("Quote", R("a", new RunStyle { Val = "Strong" }), R("b", new RunStyle { Val = "Strong" }, new Italic(), new Underline { Val = UnderlineValues.None })),
				Para(null, R("c", new Bold(), new Italic(), new Underline { Val = UnderlineValues.Single }), R("d", new Bold { Val = false }), R("e")));
			// The Guid file name keeps the temporary file unique to this run.
			var path = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid():N}.docx");
			File.WriteAllBytes(path, bytes);
			try
			{
				// Both entry points must give the same sermon, so one set of assertions runs over
				// the sermon imported from bytes and the one imported from the path.
				foreach (var sermon in new[] { WordImporter.ImportSermon("Sunday.docx", bytes), WordImporter.ImportSermon(path) })
				{
					// The Heading1 paragraph supplies the title and, as the expected blocks show,
					// also stays in the content as a block.
					Assert.Equal("Grace", sermon.Title);
					Assert.True(sermon.Content.Import);
					Assert.Equal("Intro/|Grace/B|a/BU b/BI|c/BIU d/ e/", Blocks(sermon));
					Assert.All(sermon.Content.Blocks, x => Assert.Equal("paragraph", x.Kind));
					// Each of the four blocks needs its own id.
					Assert.Equal(4, sermon.Content.Blocks.Select(x => x.Id).Distinct().Count());
				}
				// Importing from the path must leave the file's bytes untouched.
				Assert.Equal(bytes, File.ReadAllBytes(path));
			}
			finally
			{
				// Deleting in finally removes the temporary file even when an assertion fails.
				File.Delete(path);
			}
		}

		// The package re-zipped as another zip writer would: smallest size, no deflate option flags, entries marked as text.
		static byte[] Rezip(byte[] docx)
		{
			using var output = new MemoryStream();
			using (var source = new ZipArchive(new MemoryStream(docx)))
			using (var target = new ZipArchive(output, ZipArchiveMode.Create, true))
			{
				foreach (var entry in source.Entries)
				{
					using var from = entry.Open();
					// Each entry is decompressed and recompressed at SmallestSize, so the entry
					// data differs from what the SDK wrote.
					using var to = target.CreateEntry(entry.FullName, CompressionLevel.SmallestSize).Open();
					from.CopyTo(to);
				}
			}
			var bytes = output.ToArray();
			// The end-of-central-directory record is at least 22 bytes long. The search therefore
			// starts 22 bytes from the end and steps back a byte at a time until the record's
			// signature is found, which allows for a trailing archive comment.
			var end = bytes.Length - 22;
			while (BitConverter.ToUInt32(bytes, end) != 0x06054b50)
				end--;
			// Offset 16 of that record holds the start of the central directory, and offset 10
			// holds the entry count. Each central header is 46 fixed bytes plus the file name,
			// extra field and comment lengths stored at offsets 28, 30 and 32; the loop adds these
			// to step to the next header.
			for (int central = BitConverter.ToInt32(bytes, end + 16), count = BitConverter.ToUInt16(bytes, end + 10); count-- > 0;
				central += 46 + BitConverter.ToUInt16(bytes, central + 28) + BitConverter.ToUInt16(bytes, central + 30) + BitConverter.ToUInt16(bytes, central + 32))
			{
				// Masking with 0xF9 clears bits 1 and 2 of the general-purpose flags, which are
				// the deflate option bits. This is done in the local header (reached through the
				// offset stored at 42 in the central header, with its flags at 6) and in the
				// central header at 8.
				bytes[BitConverter.ToInt32(bytes, central + 42) + 6] &= 0xF9;
				bytes[central + 8] &= 0xF9;
				// Setting bit 0 of the internal file attributes marks the entry as text.
				bytes[central + 36] |= 1;
			}
			return bytes;
		}

		[Fact]
		public void WordImportReadsAPackageZippedByAnotherToolAndLeavesItsBytes()
		{
			var bytes = Rezip(Docx(Para("Heading1", R("Grace")), Para(null, R("free", new Bold()))));
			// The copy taken before import lets the last assertion show that the importer did not
			// modify the caller's array.
			var original = bytes.ToArray();
			var sermon = WordImporter.ImportSermon("Sunday.docx", bytes);
			Assert.Equal("Grace", sermon.Title);
			// The heading prints as "Grace/B" because Heading1 is bold; "free" is bold through its
			// direct property.
			Assert.Equal("Grace/B|free/B", Blocks(sermon));
			Assert.Equal(original, bytes);
		}

		[Fact]
		public void WordImportTitleIsFileNameWithoutTitleParagraph()
		{
			// With no Heading1 paragraph, the title falls back to the file name without its
			// extension. The Quote style's italic and underline still reach the run.
			var sermon = WordImporter.ImportSermon("Easter Notes.docx", Docx(Para("Quote", R("Risen"))));
			Assert.Equal("Easter Notes", sermon.Title);
			Assert.Equal("Risen/IU", Blocks(sermon));
		}

		[Fact]
		public void WordImportFailures()
		{
			// Empty bytes are not a zip package and throw InvalidDataException. Null bytes and an
			// empty file name, for either overload, throw ArgumentNullException. A path that does
			// not exist throws FileNotFoundException.
			Assert.Throws<InvalidDataException>(() => WordImporter.ImportSermon("a.docx", new byte[0]));
			Assert.Throws<ArgumentNullException>(() => WordImporter.ImportSermon("a.docx", null));
			Assert.Throws<ArgumentNullException>(() => WordImporter.ImportSermon("", Docx()));
			Assert.Throws<ArgumentNullException>(() => WordImporter.ImportSermon(""));
			Assert.Throws<FileNotFoundException>(() => WordImporter.ImportSermon(Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid():N}.docx")));
		}

		/// <summary>
		/// HeaderLine spells these names as " TITLE ", "speaker" and " venue 1". The reader
		/// therefore matches header names regardless of case and surrounding spaces, and it numbers
		/// the Date, Venue and Service columns of each occasion group.
		/// </summary>
		static readonly ImportCsvLocalizedHeaderDto Header = new ImportCsvLocalizedHeaderDto
		{
			Title = " Title ", Speaker = "Speaker", Series = "Series", Passages = "Passages", Topics = "Topics", Audience = "Audience",
			PrivateNotes = "Private Notes", Description = "Description", LiturgicalDay = "Liturgical Day", LiturgicalSeason = "Liturgical Season",
			LiturgicalYear = "Liturgical Year", Date = "Date", Venue = "Venue", Service = "Service",
		};

		/// <summary>
		/// These are the eleven fixed columns. A file that has only these columns has no occasion
		/// columns, and each of its rows must have exactly eleven fields.
		/// </summary>
		const string HeaderLine = " TITLE ,speaker,Series,Passages,Topics,Audience,Private Notes,Description,Liturgical Day,Liturgical Season,Liturgical Year";

		[Fact]
		public void CsvReadsSermonsWithOccasionGroups()
		{
			// Two occasion groups follow the fixed columns, giving 17 fields per row. Row 2 leaves
			// its last service empty; row 3 quotes a title that contains a comma and fills only
			// the first date.
			var csv = HeaderLine + ",Date 1, venue 1,SERVICE 1,Date 2,Venue 2,Service 2\n" +
				"Grace,Ann,Romans,Rom 5:1,faith,men,n,d,Easter,Spring,A,2020-04-12,Main,9am,2020-04-19,North,\n" +
				"\"Hope, Again\",Bob,,,,,,,,,,2021-01-03,,,,,\n";
			var results = SermonDocumentParseFromCsvUtility.ReadSermons(csv, Header, English);
			Assert.Null(results.HeaderErrorMessage);
			// The header counts as row 1, so the data rows are numbered 2 and 3.
			Assert.Equal(new[] { 2, 3 }, results.RowResults.Select(x => x.RowNumber));
			Assert.All(results.RowResults, x => Assert.Null(x.ErrorMessage));
			var first = results.RowResults[0].CsvSermon;
			Assert.Equal("Grace|Ann|Romans|Rom 5:1|faith|men|n|d|Easter|Spring|A", string.Join("|", first.Title, first.AuthorName, first.Series,
				first.ReferenceTags, first.TopicTags, first.Audience, first.Notes, first.Description, first.LectionaryDay, first.LectionarySeason, first.LectionaryYear));
			// Each occasion prints as date, venue and service separated by spaces, so an empty
			// service leaves a trailing space.
			Assert.Equal("2020-04-12 Main 9am|2020-04-19 North ", Occasions(first));
			var second = results.RowResults[1].CsvSermon;
			Assert.Equal("Hope, Again", second.Title);
			Assert.Equal("Bob", second.AuthorName);
			// The second group of this row is entirely empty and produces no occasion, so there is
			// a single entry; its empty venue and service leave two trailing spaces.
			Assert.Equal("2021-01-03  ", Occasions(second));
		}

		static string Occasions(CsvSermonDto sermon) =>
			string.Join("|", sermon.Occasions.Select(x => $"{x.OccasionDate} {x.OccasionVenue} {x.OccasionService}"));

		[Theory]
		[InlineData("", "Invalid or missing header.")]
		[InlineData("Speaker,Series\nAnn,Romans\n", "Invalid or missing header.")]
		[InlineData(HeaderLine + ",Date 1,Venue 1,Date 2\nGrace,,,,,,,,,,,d,v,d\n",
			"Invalid header. Every occasion must have the same set of date, venue, and service columns.")]
		public void CsvHeaderErrors(string csv, string message)
		{
			var results = SermonDocumentParseFromCsvUtility.ReadSermons(csv, Header, English);
			Assert.Equal(message, results.HeaderErrorMessage);
			// A header error stops parsing before any row is read, so RowResults is null rather
			// than empty.
			Assert.Null(results.RowResults);
		}

		[Fact]
		public void CsvRowErrorsCarryRowNumbers()
		{
			// Row 3 has a quote inside an unquoted field, and row 4 has two fields where eleven
			// are expected. The valid rows around them show that a bad row is reported without
			// stopping the rows after it.
			var csv = HeaderLine + "\nGrace,Ann,,,,,,,,,\nHo\"pe,Bob,,,,,,,,,\nFaith,Cy\nLove,Di,,,,,,,,,\n";
			var rows = SermonDocumentParseFromCsvUtility.ReadSermons(csv, Header, English).RowResults;
			Assert.Equal(new[] { 2, 3, 4, 5 }, rows.Select(x => x.RowNumber));
			// Rows with errors carry no sermon, hence the null titles.
			Assert.Equal(new[] { "Grace", null, null, "Love" }, rows.Select(x => x.CsvSermon?.Title));
			// Without occasion columns, Occasions is null, not an empty list.
			Assert.Null(rows[0].CsvSermon.Occasions);
			Assert.Equal("CSV syntax error: Ho\"pe", rows[1].ErrorMessage);
			Assert.Equal("Incorrect number of row columns. Expected: 11, Actual: 2.", rows[2].ErrorMessage);
			Assert.Null(rows[3].ErrorMessage);
		}

		/// <summary>
		/// The expected text is the same for every culture listed, so the kind labels are not
		/// translated for these cultures. A row number adds a "Row N: " prefix before the label.
		/// </summary>
		[Theory]
		[InlineData(ImportCsvMessageKind.Error, null, "en-US", "Error: Bad date.")]
		[InlineData(ImportCsvMessageKind.Error, 1234, "en-US", "Row 1234: Error: Bad date.")]
		[InlineData(ImportCsvMessageKind.Warning, null, "de-DE", "Warning: Bad date.")]
		[InlineData(ImportCsvMessageKind.Warning, 7, "de-DE", "Row 7: Warning: Bad date.")]
		[InlineData(ImportCsvMessageKind.SkippedDuplicate, null, "fr-FR", "Skipped duplicate: Bad date.")]
		[InlineData(ImportCsvMessageKind.SkippedDuplicate, 3, "en-GB", "Row 3: Skipped duplicate: Bad date.")]
		public void MessageDisplayString(ImportCsvMessageKind kind, int? row, string culture, string expected)
		{
			var message = new ImportCsvMessage { Kind = kind, RowNumber = row, MessageContents = "Bad date." };
			Assert.Equal(expected, message.ToDisplayString(new Culture(culture)));
		}

		/// <summary>
		/// A value outside the defined kinds has no label and throws.
		/// </summary>
		[Fact]
		public void MessageDisplayStringRejectsUnknownKind() =>
			Assert.Throws<ArgumentOutOfRangeException>(() => new ImportCsvMessage { Kind = (ImportCsvMessageKind) 9 }.ToDisplayString(English));
	}
}
