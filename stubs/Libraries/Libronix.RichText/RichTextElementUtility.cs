// Stand-in for Libronix.RichText's element stream extensions: EnumerateWithAncestry.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Libronix.RichText
{
	public static class RichTextElementUtility
	{
		// For each element but the end elements: the element, then its open containers, innermost first.
		public static IEnumerable<ReadOnlyCollection<RichTextElement>> EnumerateWithAncestry(this IEnumerable<RichTextElement> elements)
		{
			var open = new List<RichTextElement>();
			foreach (var element in elements)
			{
				if (element is RichTextEndElement)
				{
					if (open.Count != 0)
						open.RemoveAt(0);
					continue;
				}
				var ancestry = new List<RichTextElement>(open.Count + 1) { element };
				ancestry.AddRange(open);
				yield return ancestry.AsReadOnly();
				if (element.IsContainer)
					open.Insert(0, element);
			}
		}
	}
}
