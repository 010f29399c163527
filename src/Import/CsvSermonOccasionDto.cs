/*
 * One occasion's date, venue and service, each as raw CSV text.
 */
namespace Lorvinix.SermonWriterApi.Client.Import
{
    public class CsvSermonOccasionDto
    {
        public string OccasionDate { get; set; }
        public string OccasionVenue { get; set; }
        public string OccasionService { get; set; }
    }
}
