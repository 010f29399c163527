/*
 * Supplies the base ServiceEnumJsonConverter with a factory that wraps the raw string value in a
 * CalendarKind.
 */
using Facility.Core;

namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public sealed class CalendarKindJsonConverter : ServiceEnumJsonConverter<CalendarKind>
    {
        protected override CalendarKind CreateCore(string value)
        {
            return new CalendarKind(value);
        }
    }
}
