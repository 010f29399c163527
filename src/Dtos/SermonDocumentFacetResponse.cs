/*
 * Mutable DTO returning a field's facet values alongside a separate list of counts.
 */
using System.Collections.Generic;

namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public sealed class SermonDocumentFacetResponse
    {
        public string Field { get; set; }
        public IReadOnlyList<string> Values { get; set; }
        public IReadOnlyList<int> Counts { get; set; }
    }
}
