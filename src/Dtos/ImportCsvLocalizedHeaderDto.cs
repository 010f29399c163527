/*
 * Holds fourteen string properties, one per sermon field, and is carried as an
 * ImportCsvRequestDto's LocalizedHeader. Each value is free text that nothing here checks. Date is
 * a string too, so no date parsing happens at this level.
 */
namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public class ImportCsvLocalizedHeaderDto
    {
        public string Title { get; set; }
        public string Speaker { get; set; }
        public string Series { get; set; }
        public string Passages { get; set; }
        public string Topics { get; set; }
        public string Audience { get; set; }
        public string PrivateNotes { get; set; }
        public string Description { get; set; }
        public string LiturgicalDay { get; set; }
        public string LiturgicalSeason { get; set; }
        public string LiturgicalYear { get; set; }
        public string Date { get; set; }
        public string Venue { get; set; }
        public string Service { get; set; }
    }
}
