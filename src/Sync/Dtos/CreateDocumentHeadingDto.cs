/*
 * Carries a single external id string and nothing else.
 */
namespace Lorvinix.SermonWriterApi.Client.Sync.Dtos
{
	public sealed class CreateDocumentHeadingDto
	{
		public string ExternalId { get; set; }
	}
}
