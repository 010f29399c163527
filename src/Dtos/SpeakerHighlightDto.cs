/*
 * Mutable DTO for a speaker highlight: text size and color, stroke kind and color, and background
 * color, all as strings.
 */
namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public sealed class SpeakerHighlightDto
    {
        public string TextSize { get; set; }
        public string TextColor { get; set; }
        public string StrokeKind { get; set; }
        public string StrokeColor { get; set; }
        public string BackgroundColor { get; set; }
    }
}
