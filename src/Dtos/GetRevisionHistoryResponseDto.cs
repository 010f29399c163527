/*
 * Lists revisions, each with a user id and a modification time.
 */
using System.Collections.Generic;

namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public class GetRevisionHistoryResponseDto
    {
        public IReadOnlyList<RevisionDto> Revisions { get; set; }
    }
}
