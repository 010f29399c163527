/*
 * Holds a nullable date, author id, author name and active flag. Date goes through
 * IsoDateOnlyJsonConverter. Clone copies each value into a new instance; all are value types or
 * strings, so the copy is independent.
 */
using System;
using Libronix.Utility.Json.Converters;
using Newtonsoft.Json;

namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public sealed class AutoPublishInfoDto
    {
        [JsonConverter(typeof(IsoDateOnlyJsonConverter))]
        public DateTime? Date { get; set; }
        public int? AuthorId { get; set; }
        public string AuthorName { get; set; }
        public bool? Active { get; set; }

        public AutoPublishInfoDto Clone()
        {
            return new AutoPublishInfoDto
            {
                Date = Date,
                AuthorId = AuthorId,
                AuthorName = AuthorName,
                Active = Active
            };
        }
    }
}
