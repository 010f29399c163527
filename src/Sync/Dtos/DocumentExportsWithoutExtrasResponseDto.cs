/*
 * Wraps a read-only list of DocumentExportsWithoutExtrasDto entries, each pairing a document id
 * with its exports.
 */
namespace Lorvinix.SermonWriterApi.Client.Sync.Dtos
{
	using System.Collections.ObjectModel;
	using Newtonsoft.Json.Linq;

	public sealed class DocumentExportsWithoutExtrasResponseDto
	{
		public ReadOnlyCollection<DocumentExportsWithoutExtrasDto> DocumentExports { get; set; }
	}
}
