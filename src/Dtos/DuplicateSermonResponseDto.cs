/*
 * The whole duplicate-sermon response is a single string Id.
 */
namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public sealed class DuplicateSermonResponseDto
    {
        public string Id { get; set; }
    }
}
