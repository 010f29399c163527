/*
 * Mutable DTO that filters sermon documents on one field by a list of values.
 */
using System.Collections.Generic;

namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public sealed class SermonDocumentFacetFilter
    {
        public string Field { get; set; }
        public IReadOnlyList<string> Values { get; set; }
    }
}
