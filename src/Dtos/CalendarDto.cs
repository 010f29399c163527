/*
 * Describes one calendar by id, title, CalendarKind and default holiday region. IsOptOut is
 * nullable, so an unset value differs from false.
 */
using Newtonsoft.Json;

namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public sealed class CalendarDto
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public CalendarKind Kind { get; set; }
        public string DefaultHolidayRegion { get; set; }
        public bool? IsOptOut { get; set; }
    }
}
