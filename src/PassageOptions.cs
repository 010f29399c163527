/*
 * Immutable display options for a passage: a style name, not checked against MaxStyleLength, and
 * three nullable flags for verse numbers, section headings and words of Christ in red.
 */
namespace Lorvinix.SermonWriterApi.Client
{
	public sealed class PassageOptions
	{
		public const int MaxStyleLength = 100;

		public PassageOptions(string styleName, bool? verseNumbers, bool? sectionHeadings, bool? wordsOfChristInRed)
		{
			StyleName = styleName;
			VerseNumbers = verseNumbers;
			SectionHeadings = sectionHeadings;
			WordsOfChristInRed = wordsOfChristInRed;
		}

		public string StyleName { get; }
		public bool? VerseNumbers { get; }
		public bool? SectionHeadings { get; }
		public bool? WordsOfChristInRed { get; }
	}
}
