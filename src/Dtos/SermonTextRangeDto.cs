/*
 * Mutable DTO for a text range as position and saved strings.
 */
namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public sealed class SermonTextRangeDto
    {
        public string Position { get; set; }
        public string Saved { get; set; }
    }
}
