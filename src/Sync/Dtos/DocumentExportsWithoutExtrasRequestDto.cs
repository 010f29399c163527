/*
 * Lists several document ids together with an API version number. The ids are exposed only as a
 * read-only list.
 */
namespace Lorvinix.SermonWriterApi.Client.Sync.Dtos
{
	using System.Collections.Generic;
	using Lorvinix.SermonWriterApi;

	public sealed class DocumentExportsWithoutExtrasRequestDto
	{
		public IReadOnlyList<string> DocumentIds { get; set; }

		public int ApiVersion { get; set; }
	}
}
