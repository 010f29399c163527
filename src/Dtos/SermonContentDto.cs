/*
 * Mutable DTO for sermon content: an optional Import flag, author and series info, and the blocks.
 */
using System.Collections.ObjectModel;

namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public sealed class SermonContentDto
    {
        public bool? Import { get; set; }
        public SermonInfoDto Info { get; set; }
        public ReadOnlyCollection<SermonBlockDto> Blocks { get; set; }
    }
}
