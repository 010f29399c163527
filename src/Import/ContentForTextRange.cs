/*
 * Pairs a sermon text range with a contents entry title and the rich text elements that belong to
 * that range.
 */
using System.Collections.Generic;
using Libronix.RichText;
using Lorvinix.SermonWriterApi.Client.Dtos;

namespace Lorvinix.SermonWriterApi.Client.Import
{
	public class ContentForTextRange
	{
		public SermonTextRangeDto TextRange { get; set; }

		public string ContentsEntryTitle { get; set; }

		public IReadOnlyCollection<RichTextElement> RichTextContent { get; set; }
	}
}
