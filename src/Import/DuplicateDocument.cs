/*
 * Holds a document title together with its occasions, as a record of a document found to be a
 * duplicate.
 */
using System.Collections.ObjectModel;
using Lorvinix.SermonWriterApi.Client.Sync.Dtos;

namespace Lorvinix.SermonWriterApi.Client.Import
{
	public class DuplicateDocument
	{
		public string Title { get; set; }

		public ReadOnlyCollection<OccasionInfoDto> Occasions { get; set; }
	}
}
