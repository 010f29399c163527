/*
 * Carries a Word file name and its bytes, matching WordImporter's byte-array ImportSermon.
 */
namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public class ImportWordRequestDto
    {
        public string FileName { get; set; }
        public byte[] File { get; set; }
    }
}
