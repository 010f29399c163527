/*
 * Links one document id to a read-only list of export info entries.
 */
namespace Lorvinix.SermonWriterApi.Client.Sync.Dtos
{
	using System.Collections.ObjectModel;

	public sealed class DocumentExportsWithoutExtrasDto
	{
		public string DocumentId { get; set; }
		public ReadOnlyCollection<ExportInfoDto> Exports { get; set; }
	}
}
