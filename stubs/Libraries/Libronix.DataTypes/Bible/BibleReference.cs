// Stand-in for Libronix.DataTypes.Bible.BibleReference: a book, chapter and optional verse, saved as "bible.1.2.3".
using Libronix.Utility;

namespace Libronix.DataTypes.Bible
{
	public sealed class BibleReference : DataTypeReference
	{
		internal BibleReference(int book, int chapter, int? verse)
		{
			m_book = book;
			m_chapter = chapter;
			m_verse = verse;
		}

		public override string SaveToString() => m_verse is int verse ?
			StringUtility.FormatInvariant("bible.{0}.{1}.{2}", m_book, m_chapter, verse) :
			StringUtility.FormatInvariant("bible.{0}.{1}", m_book, m_chapter);

		readonly int m_book;
		readonly int m_chapter;
		readonly int? m_verse;
	}
}
