/*
 * Reports an import outcome: an invalid-file flag, counts of skipped documents, warnings and
 * errors, plus messages and resulting documents in concrete read-only collections.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public class ImportCsvResultDto
    {
        public bool InvalidCsvFile { get; set; }
        public int DocumentSkippedCount { get; set; }
        public int WarningCount { get; set; }
        public int ErrorCount { get; set; }
        public ReadOnlyCollection<string> Messages { get; set; }
        public ReadOnlyCollection<SermonDocumentDto> Documents { get; set; }
    }
}
