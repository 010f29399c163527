/*
 * Search result holding matched sermons, facet responses and a Next string.
 */
using System.Collections.Generic;

namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public sealed class FindSermonDocumentsResponseDto
    {
        public IReadOnlyList<MatchedSermonDocumentDto> Sermons { get; set; }
        public IReadOnlyList<SermonDocumentFacetResponse> Facets { get; set; }
        public string Next { get; set; }
    }
}
