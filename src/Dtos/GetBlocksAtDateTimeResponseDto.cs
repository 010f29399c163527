/*
 * Pairs a list of sermon blocks with a RequiresNewerApiVersion flag, which is false when unset.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public sealed class GetBlocksAtDateTimeResponseDto
    {
        public bool RequiresNewerApiVersion { get; set; }
        public IReadOnlyList<SermonBlockDto> Blocks { get; set; }
    }
}
