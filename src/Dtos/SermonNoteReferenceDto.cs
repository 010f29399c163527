/*
 * Mutable DTO for a reference in raw form and in display form.
 */
namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public sealed class SermonNoteReferenceDto
    {
        public string Raw { get; set; }
        public string Display { get; set; }
    }
}
