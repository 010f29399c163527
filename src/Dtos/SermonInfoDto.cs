/*
 * Mutable DTO holding a sermon's author and series as plain strings.
 */
namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public sealed class SermonInfoDto
    {
        public string Author { get; set; }
        public string Series { get; set; }
    }
}
