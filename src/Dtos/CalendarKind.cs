/*
 * Wraps a calendar kind string as a value type, compared by ordinal, case-sensitive string
 * equality.
 */
using System;
using Newtonsoft.Json;

namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    [JsonConverter(typeof(CalendarKindJsonConverter))]
    public readonly struct CalendarKind : IEquatable<CalendarKind>
    {
        public CalendarKind(string value) => m_value = value;
        /// <summary>
        /// A null value renders as "", so default(CalendarKind), new CalendarKind(null) and new
        /// CalendarKind("") are all equal and hash alike.
        /// </summary>
        public override string ToString() => m_value ?? "";
        public bool Equals(CalendarKind other) => ToString() == other.ToString();
        public override bool Equals(object obj) => obj is CalendarKind other && Equals(other);
        public override int GetHashCode() => ToString().GetHashCode();
        public static bool operator ==(CalendarKind left, CalendarKind right) => left.Equals(right);
        public static bool operator !=(CalendarKind left, CalendarKind right) => !left.Equals(right);

        private readonly string m_value;
    }
}
