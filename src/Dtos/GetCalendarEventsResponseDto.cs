/*
 * Returns a list of calendar events together with a Next string.
 */
using System.Collections.Generic;

namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public sealed class GetCalendarEventsResponseDto
    {
        public IReadOnlyList<CalendarEventDto> Events { get; set; }
        public string Next { get; set; }
    }
}
