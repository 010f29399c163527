/*
 * Mutable DTO for a note anchor, with reference, headword and text range parts and a rich text
 * preview.
 */
namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public sealed class SermonNoteAnchorDto
    {
        public SermonNoteReferenceDto Reference { get; set; }
        public SermonNoteHeadwordDto Headword { get; set; }
        public SermonNoteTextRangeDto TextRange { get; set; }
        public string PreviewRichText { get; set; }
    }
}
