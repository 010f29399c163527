/*
 * Holds the suggestion strings for a sermon field auto-complete.
 */
using System.Collections.Generic;

namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public sealed class GetSermonFieldAutoCompleteResponseDto
    {
        public IReadOnlyList<string> Suggestions { get; set; }
    }
}
