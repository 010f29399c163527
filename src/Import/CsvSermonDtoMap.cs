/*
 * Maps each sermon property to a localized header label so that CsvHelper can find the columns by
 * name. One instance is built per parse, because the column names depend on the labels passed in.
 */
using CsvHelper.Configuration;
using Lorvinix.SermonWriterApi.Client.Dtos;

namespace Lorvinix.SermonWriterApi.Client.Import
{
    public sealed class CsvSermonDtoMap : ClassMap<CsvSermonDto>
    {
        /// <summary>
        /// Names come straight from the passed labels; ReadSermons passes a trimmed, lower-cased
        /// copy so they match the file headers, which it lowers and trims the same way.
        /// </summary>
        public CsvSermonDtoMap(ImportCsvLocalizedHeaderDto localizedHeader)
        {
            Map(m => m.Title, true).Name(localizedHeader.Title);
            Map(m => m.AuthorName, true).Name(localizedHeader.Speaker);
            Map(m => m.Series, true).Name(localizedHeader.Series);
            Map(m => m.ReferenceTags, true).Name(localizedHeader.Passages);
            Map(m => m.TopicTags, true).Name(localizedHeader.Topics);
            Map(m => m.Audience, true).Name(localizedHeader.Audience);
            Map(m => m.Notes, true).Name(localizedHeader.PrivateNotes);
            Map(m => m.Description, true).Name(localizedHeader.Description);
            Map(m => m.LectionaryDay, true).Name(localizedHeader.LiturgicalDay);
            Map(m => m.LectionarySeason, true).Name(localizedHeader.LiturgicalSeason);
            Map(m => m.LectionaryYear, true).Name(localizedHeader.LiturgicalYear);
        }
    }
}
