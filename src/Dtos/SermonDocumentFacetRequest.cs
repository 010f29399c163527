/*
 * Mutable DTO asking for facets on one field, with an optional limit.
 */
namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public sealed class SermonDocumentFacetRequest
    {
        public string Field { get; set; }
        public int? Limit { get; set; }
    }
}
