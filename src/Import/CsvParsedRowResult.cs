namespace Lorvinix.SermonWriterApi.Client.Import
{
    /// <summary>
    /// Outcome for one CSV data row. Report errors by RowNumber, not by list index, since the two
    /// may differ.
    /// </summary>
    public class CsvParsedRowResult
    {
        /// <summary>
        /// The row number on which the data was found. This may or may not correspond to the list order.
        /// </summary>
        public int RowNumber { get; set; }
        public CsvSermonDto CsvSermon { get; set; }
        public string ErrorMessage { get; set; }
    }
}
