/*
 * Mutable DTO for a note's text range: resource id and title, a nested lookup, nullable offset and
 * length, version and saved strings, and a reference.
 */
namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public sealed class SermonNoteTextRangeDto
    {
        public string ResourceId { get; set; }
        public string ResourceFullTitle { get; set; }
        public SermonNoteTextRangeLookupDto Lookup { get; set; }
        public int? Offset { get; set; }
        public int? Length { get; set; }
        public string Version { get; set; }
        public string Saved { get; set; }
        public SermonNoteReferenceDto Reference { get; set; }
    }
}
