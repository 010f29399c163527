/*
 * Mutable DTO for a note: its id, its anchors and its content.
 */
using System.Collections.Generic;

namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public sealed class SermonNoteDto
    {
        public string NoteId { get; set; }
        public IReadOnlyList<SermonNoteAnchorDto> Anchors { get; set; }
        public SermonNoteContentDto Content { get; set; }
    }
}
