using System.Collections.Generic;

namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public sealed class SermonInfoDto
    {
        public string Author { get; set; }
        public GroupInfoDto Church { get; set; }
        public string Series { get; set; }
        public IReadOnlyList<ExportDto> Exports { get; set; }
        public AutoPublishInfoDto AutoPublish { get; set; }
    }
}
