// Stand-in for Libronix.DataTypes references: DataTypeReference, HeadwordReference and DataTypeUtility, in the saved form "bible.1.2.3" / "headword.word".
using System.Globalization;
using System.Text.RegularExpressions;
using Libronix.DataTypes.Bible;

namespace Libronix.DataTypes
{
	public abstract class DataTypeReference
	{
		public abstract string SaveToString();
	}

	public sealed class HeadwordReference : DataTypeReference
	{
		internal HeadwordReference(string headword) => m_headword = headword;

		public override string SaveToString() => c_prefix + m_headword;

		internal const string c_prefix = "headword.";
		readonly string m_headword;
	}

	public static class DataTypeUtility
	{
		// Saved forms: "bible.{book}.{chapter}" or "bible.{book}.{chapter}.{verse}" (numbers from 1, no leading zeros), or "headword.{headword}"; else null.
		public static DataTypeReference TryLoadReference(string reference)
		{
			if (reference == null)
				return null;
			if (reference.StartsWith(HeadwordReference.c_prefix, System.StringComparison.Ordinal) && reference.Length > HeadwordReference.c_prefix.Length)
				return new HeadwordReference(reference.Substring(HeadwordReference.c_prefix.Length));
			var match = s_bibleRegex.Match(reference);
			if (!match.Success || !int.TryParse(match.Groups[1].Value, NumberStyles.None, CultureInfo.InvariantCulture, out int book) ||
				!int.TryParse(match.Groups[2].Value, NumberStyles.None, CultureInfo.InvariantCulture, out int chapter))
				return null;
			if (!match.Groups[3].Success)
				return new BibleReference(book, chapter, null);
			return int.TryParse(match.Groups[3].Value, NumberStyles.None, CultureInfo.InvariantCulture, out int verse) ? new BibleReference(book, chapter, verse) : null;
		}

		static readonly Regex s_bibleRegex = new Regex(@"^bible\.([1-9][0-9]*)\.([1-9][0-9]*)(?:\.([1-9][0-9]*))?$", RegexOptions.CultureInvariant);
	}
}
