using System.Collections.Generic;

namespace Lorvinix.SermonWriterApi.Client.Import
{
    public class CsvParsedResults
    {
        /// <summary>
        /// results for each row, in order as they appeared in the csv file. Will be null if a header error occurred.
        /// </summary>
        public IReadOnlyList<CsvParsedRowResult> RowResults { get; set; }

        /// <summary>
        /// Describes a header error. RowResults is null in that case, so check this before reading
        /// the rows.
        /// </summary>
        public string HeaderErrorMessage { get; set; }
        
    }
}
