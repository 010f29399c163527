/*
 * Mutable DTO for one piece of block content: text, formatting flags and font strings, an optional
 * reference and speaker highlight, and a Blank flag.
 */
namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public sealed class SermonBlockContentItemDto
    {
        public string Text { get; set; }
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool Underline { get; set; }
        public string FontCapitals { get; set; }
        public string FontVariant { get; set; }
        public SermonReferenceDto Reference { get; set; }
        public SpeakerHighlightDto Highlight { get; set; }
        public bool Blank { get; set; }
    }
}
