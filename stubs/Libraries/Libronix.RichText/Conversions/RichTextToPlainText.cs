// Stand-in for Libronix.RichText.Conversions.RichTextToPlainText: the text of the runs and tabs, each paragraph on a line of its own.
using System.Collections.Generic;
using System.Text;

namespace Libronix.RichText.Conversions
{
	public static class RichTextToPlainText
	{
		public static string Convert(IEnumerable<RichTextElement> elements)
		{
			var text = new StringBuilder();
			var open = new Stack<RichTextElement>();
			int newLines = 0;
			foreach (var element in elements)
			{
				if (element is RichTextEndElement)
				{
					if (open.Count != 0 && open.Pop() is RichTextParagraph)
						newLines++;
				}
				else if (element.IsContainer)
				{
					open.Push(element);
					if (element is RichTextParagraph && newLines == 0 && text.Length != 0)
						newLines = 1;
				}
				else
				{
					text.Append('\n', newLines).Append(element is RichTextRun run ? run.Text : "\t");
					newLines = 0;
				}
			}
			return text.ToString();
		}
	}
}
