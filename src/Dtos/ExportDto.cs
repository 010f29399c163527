/*
 * Records one export by kind, id, optional date and a mapping string. Clone returns a new instance
 * with the same four values; since none is a mutable reference, the copy is independent.
 */
using System;

namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public sealed class ExportDto
    {
        public string Kind { get; set; }
        public string Id { get; set; }
        public DateTime? Date { get; set; }
        public string ProclaimServiceItemMapping { get; set; }

        public ExportDto Clone()
        {
            return new ExportDto
            {
                Kind = Kind,
                Id = Id,
                Date = Date,
                ProclaimServiceItemMapping = ProclaimServiceItemMapping
            };
        }
    }
}
