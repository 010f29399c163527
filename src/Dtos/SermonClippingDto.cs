/*
 * Mutable DTO for a clipping: its source resource, text range, title and slide text.
 */
namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public sealed class SermonClippingDto
    {
        public SermonResourceDto Resource { get; set; }
        public SermonTextRangeDto TextRange { get; set; }
        public string Title { get; set; }
        public string SlideText { get; set; }
    }
}
