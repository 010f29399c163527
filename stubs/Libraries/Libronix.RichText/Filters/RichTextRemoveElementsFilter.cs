// Stand-in for Libronix.RichText.Filters.RichTextRemoveElementsFilter: drops the elements a callback names, with all they contain.
using System;
using System.Collections.Generic;

namespace Libronix.RichText.Filters
{
	public sealed class RichTextRemoveElementsFilter
	{
		public Func<RichTextElement, bool> RemoveElementCallback { get; set; }

		public IEnumerable<RichTextElement> Execute(IEnumerable<RichTextElement> elements)
		{
			int removedDepth = 0;
			foreach (var element in elements)
			{
				if (removedDepth != 0)
				{
					if (element is RichTextEndElement)
						removedDepth--;
					else if (element.IsContainer)
						removedDepth++;
				}
				else if (element is not RichTextEndElement && RemoveElementCallback(element))
				{
					if (element.IsContainer)
						removedDepth = 1;
				}
				else
				{
					yield return element;
				}
			}
		}
	}
}
