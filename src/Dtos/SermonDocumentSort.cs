/*
 * Sort orders for sermon documents: relevance, date either way, or title.
 */
namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public enum SermonDocumentSort
    {
        Relevance,
        DateDescending,
        DateAscending,
        Title,
    }
}
