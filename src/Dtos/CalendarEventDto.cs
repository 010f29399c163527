/*
 * Carries one calendar event, keeping its start and end dates as plain strings.
 */
namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public sealed class CalendarEventDto
    {
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string Title { get; set; }
    }
}
