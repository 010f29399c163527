/*
 * Bundles the CSV text with its language, formatting locales, a localized header set and topic
 * auto-complete kinds.
 */
using System.Collections.Generic;

namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public class ImportCsvRequestDto
    {
        public string Csv { get; set; }
        public string Language { get; set; }
        public IReadOnlyCollection<string> FormattingLocales { get; set; }
        public ImportCsvLocalizedHeaderDto LocalizedHeader { get; set; }
        public IReadOnlyCollection<string> TopicAutoCompleteKinds { get; set; }
    }
}
