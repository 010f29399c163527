/*
 * Mutable DTO with a nullable offset and length and a version string.
 */
namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public sealed class SermonNoteTextRangeLookupDto
    {
        public int? Offset { get; set; }
        public int? Length { get; set; }
        public string Version { get; set; }
    }
}
