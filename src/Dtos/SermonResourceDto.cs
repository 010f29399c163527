/*
 * Mutable DTO naming a resource by id, title and version.
 */
namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public sealed class SermonResourceDto
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Version { get; set; }
    }
}
