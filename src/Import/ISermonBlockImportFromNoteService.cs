using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Libronix.RichText;
using Lorvinix.SermonWriterApi.Client.Dtos;

namespace Lorvinix.SermonWriterApi.Client.Import
{
	/// <summary>
	/// The caller's services for importing sermon blocks from notes.
	/// </summary>
	public interface ISermonBlockImportFromNoteService
	{
		/// <summary>
		/// The serializer comes from the implementation; this interface does not fix its settings.
		/// </summary>
		RichTextSerializer GetRichTextSerializer();

		/// <summary>
		/// Loads the content of each text range anchor; the result has one item (or null) per anchor, in order.
		/// </summary>
		Task<ReadOnlyCollection<ContentForTextRange>> GetContentForTextRangeAnchorBatchAsync(IReadOnlyList<SermonNoteAnchorDto> anchors,
			CancellationToken cancellationToken);
	}
}
