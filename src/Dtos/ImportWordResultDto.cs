/*
 * Wraps the SermonDocumentDto that a Word import produces.
 */
namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public class ImportWordResultDto
    {
        public SermonDocumentDto Document { get; set; }
    }
}
