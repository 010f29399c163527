/*
 * Mutable DTO pairing a note id with the sermon blocks for that note.
 */
using System.Collections.ObjectModel;

namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public sealed class SermonBlocksForNoteDto
    {
        public string NoteId { get; set; }
        public ReadOnlyCollection<SermonBlockDto> Blocks { get; set; }
    }
}
