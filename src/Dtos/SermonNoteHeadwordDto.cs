/*
 * Mutable DTO carrying a note anchor's headword as plain text.
 */
namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public sealed class SermonNoteHeadwordDto
    {
        public string Text { get; set; }
    }
}
