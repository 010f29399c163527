/*
 * Mutable DTO holding only the reference of a passage.
 */
namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public sealed class SermonPassageDto
    {
        public SermonReferenceDto Reference { get; set; }
    }
}
