/*
 * Returns a list of calendars together with a Next string.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public sealed class ListCalendarsResponseDto
    {
        public IReadOnlyList<CalendarDto> Calendars { get; set; }
        public string Next { get; set; }
    }
}
