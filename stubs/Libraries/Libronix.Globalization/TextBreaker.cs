// Stand-in for Libronix.Globalization.TextBreaker: finds sentence breaks and splits text on them.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Libronix.Globalization
{
	public static class TextBreaker
	{
		// The offsets at which a sentence starts after another: after '.', '!' or '?' (and closing quotes or brackets) and before the whitespace that follows.
		public static IReadOnlyList<int> GetSentenceBreaks(string text, string languageName) =>
			s_sentenceEndRegex.Matches(text).Select(x => x.Index + x.Length).ToList().AsReadOnly();

		public static IEnumerable<string> SplitOnTextBreaks(string text, IEnumerable<int> breaks)
		{
			int start = 0;
			foreach (int textBreak in breaks)
			{
				yield return text.Substring(start, textBreak - start);
				start = textBreak;
			}
			yield return text.Substring(start);
		}

		static readonly Regex s_sentenceEndRegex = new Regex(@"[.!?]+[""'\u2019\u201D)\]]*(?=\s+\S)", RegexOptions.CultureInvariant);
	}
}
