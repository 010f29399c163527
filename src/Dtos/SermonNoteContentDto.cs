/*
 * Mutable DTO carrying a note's content as a rich text string.
 */
namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public sealed class SermonNoteContentDto
    {
        public string RichText { get; set; }
    }
}
