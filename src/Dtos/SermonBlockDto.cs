/*
 * Mutable DTO for one sermon block; Kind is a wire string that BlockKindMapper.Map turns into
 * Unknown when it is not recognised.
 */
using System.Collections.ObjectModel;

namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public sealed class SermonBlockDto
    {
        public string Id { get; set; }
        public string Kind { get; set; }
        public int Indent { get; set; }
        public ReadOnlyCollection<SermonBlockContentItemDto> Content { get; set; }
        public SermonPassageDto Passage { get; set; }
        public SermonClippingDto Clipping { get; set; }
    }
}
