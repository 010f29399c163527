/*
 * Holds one sermon row read from the CSV file, with every field kept as raw text and any occasions
 * gathered separately from numbered date, venue and service columns.
 */
using System.Collections.Generic;

namespace Lorvinix.SermonWriterApi.Client.Import
{
    public class CsvSermonDto
    {
        public string Title { get; set; }
        public string AuthorName { get; set; }
        public string Series { get; set; }
        public string ReferenceTags { get; set; }
        public string TopicTags { get; set; }
        public string Audience { get; set; }
        public string Notes { get; set; }
        public string Description { get; set; }
        public string LectionaryDay { get; set; }
        public string LectionarySeason { get; set; }
        public string LectionaryYear { get; set; }
        /// <summary>
        /// Not named in the class map; the CSV reader fills it only when the header has occasion
        /// columns, and may leave it empty.
        /// </summary>
        public IReadOnlyList<CsvSermonOccasionDto> Occasions { get; set; }

    }
}
