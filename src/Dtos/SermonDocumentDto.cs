/*
 * A sermon document is a title plus its content. MatchedSermonDocumentDto is the element type of
 * search results. It wraps one document with an external id and occasion details, and its
 * OccasionDate goes through IsoDateOnlyJsonConverter instead of the default DateTime handling.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Libronix.DataTypes.Bible;
using Libronix.Utility;
using Libronix.Utility.Json.Converters;
using Newtonsoft.Json;

namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public sealed class SermonDocumentDto
    {
        public string Title { get; set; }
        public SermonContentDto Content { get; set; }
    }

    public sealed class MatchedSermonDocumentDto
    {
        public string ExternalId { get; set; }
        [JsonConverter(typeof(IsoDateOnlyJsonConverter))]
        public DateTime? OccasionDate { get; set; }
        public string OccasionVenue { get; set; }
        public string OccasionService { get; set; }
        public int? OccasionIndex { get; set; }
        public SermonDocumentDto Document { get; set; }
    }
}
