/*
 * Collects every sermon document search parameter: query, language, date and reference ranges,
 * facet filters and requests, document ids, sort, limit and a Next string.
 */
using System.Collections.Generic;

namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public sealed class FindSermonDocumentsRequestDto
    {
        public string Query { get; set; }
        public string Language { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string ReferenceRange { get; set; }
        public bool IncludeBlockContent { get; set; }
        public IReadOnlyList<SermonDocumentFacetFilter> Filters { get; set; }
        public IReadOnlyList<SermonDocumentFacetRequest> FacetRequests { get; set; }
        public IReadOnlyList<string> DocumentIds { get; set; }
        public string FacetFindText { get; set; }
        public SermonDocumentSort? Sort { get; set; }
        /// <summary>
        /// These two flags are plain bools, so an unset request sends false for both, while Sort,
        /// TzoMinutes and Limit stay null.
        /// </summary>
        public bool ExcludeTemplates { get; set; }
        public bool ExcludeNonTemplates { get; set; }
        public int? TzoMinutes { get; set; }
        public int? Limit { get; set; }
        public string Next { get; set; }
    }
}
