/*
 * Mutable DTO for a reference in raw form and as text.
 */
namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public sealed class SermonReferenceDto
    {
        public string Raw { get; set; }
        public string Text { get; set; }
    }
}
