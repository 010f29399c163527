/*
 * Parses CSV text into sermon rows and returns either one header error or a result for each data
 * row, holding a mapped sermon or an error message. ReadSermons trims and lower-cases the
 * localized header labels, sets CsvHelper to match file headers the same way, and requires a title
 * column. It then groups date, venue and service columns into numbered occasions and rejects
 * headers where only some groups have a given kind of column. Each later row becomes one result in
 * read order. A BadDataFound callback catches syntax errors and passes them to the read loop
 * through a flag the two share.
 */
using Libronix.Globalization;
using Libronix.Utility;
using Lorvinix.SermonWriterApi.Client.Dtos;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Lorvinix.SermonWriterApi.Client.Import
{
    public static class SermonDocumentParseFromCsvUtility
    {
        /// <summary>
        /// Returns only HeaderErrorMessage, with null RowResults, when the text is empty, the
        /// header cannot be read, the title column is missing or the occasion columns are uneven;
        /// otherwise RowResults holds one entry for each data row.
        /// </summary>
        public static CsvParsedResults ReadSermons(string csvText,
            ImportCsvLocalizedHeaderDto localizedHeader, Culture culture)
        {
            CsvParsedResults results = new CsvParsedResults();
            List<CsvParsedRowResult> rowResults = new List<CsvParsedRowResult>();

            //message if blank
            if (csvText.IsNullOrEmpty())
            {
                results.HeaderErrorMessage = ClientResourceManagerUtility.GetLocalizedString("ImportCsvMessage_InvalidOrMissingHeader", culture);
                return results;
            };

            // The lowered labels serve both as class map names and as prefixes for the occasion
            // column tests, and both compare against lowered file headers.
            ImportCsvLocalizedHeaderDto trimmedHeader = TrimAndLowerCaseHeader(localizedHeader, culture);

           using (StringReader reader = new StringReader(csvText))
            using (CsvHelper.CsvReader csv = new CsvHelper.CsvReader(reader, System.Globalization.CultureInfo.InvariantCulture))
            {
                   // Whitespace around fields is trimmed, so an occasion value made only of spaces
                   // counts as empty below.
                   csv.Configuration.TrimOptions = CsvHelper.Configuration.TrimOptions.Trim;
                csv.Configuration.HasHeaderRecord = true;
                // With MissingFieldFound null, absent fields do not throw; rows of the wrong width
                // are reported by the column-count check in the loop instead.
                csv.Configuration.MissingFieldFound = null;
                csv.Configuration.RegisterClassMap(new CsvSermonDtoMap(trimmedHeader));

                // File headers are lowered and trimmed like the labels, so a file header " TITLE "
                // matches a label "Title".
                csv.Configuration.PrepareHeaderForMatch = (header, index) => header.ToLower(culture.FormatCultureInfo).Trim();

                // Shared with the BadDataFound callback: the callback sets them while a line is
                // read, and the loop reports the error and clears the flag for that row.
                bool currentRecordIsBad = false;
                string errorMessage = "";
                csv.Configuration.BadDataFound = (readingContext) =>
                {
                    currentRecordIsBad = true;
                    errorMessage = readingContext.Field;
                };

                // The first Read loads the header line; bad data there sets the flag, and the
                // check below reports it as a header error.
                csv.Read();
                csv.ReadHeader();

                //make sure title column is present, at least
                if (currentRecordIsBad || !csv.Context.HeaderRecord.Any(x => culture.StringComparerIgnoreCase.Equals(x, trimmedHeader.Title)))
                {
                    // Only the title column is required, compared with the culture's
                    // case-insensitive comparer.
                    results.HeaderErrorMessage = ClientResourceManagerUtility.GetLocalizedString("ImportCsvMessage_InvalidOrMissingHeader", culture);
                    return results;

                }

                List<OccasionColumnGroup> occasionGroups = GetOccasionGroups(trimmedHeader, csv.Context.HeaderRecord, culture);

                // Counts how many groups have each kind of column. Example: headers "date",
                // "venue" and "date 2" give groups "" and "2"; the venue count of 1 differs from
                // the 2 groups, so the header is rejected.
                int occasionDateCount = occasionGroups.Count(x => !x.DateCol.IsNullOrEmpty());
                int occasionVenueCount = occasionGroups.Count(x => !x.VenueCol.IsNullOrEmpty());
                int occasionServiceCount = occasionGroups.Count(x => !x.ServiceCol.IsNullOrEmpty());

                //don't let users only use some of the columns
                if ((occasionDateCount > 0 && occasionDateCount != occasionGroups.Count) ||
                    (occasionVenueCount > 0 && occasionVenueCount != occasionGroups.Count) ||
                    (occasionServiceCount > 0 && occasionServiceCount != occasionGroups.Count))
                {
                    results.HeaderErrorMessage = ClientResourceManagerUtility.GetLocalizedString("ImportCsvMessage_OccasionHeadersUnequalMembers", culture);
                    return results;
                }


                // Every remaining line yields exactly one result, added whether it parsed or not.
                while (csv.Read())
                {
                    CsvParsedRowResult parsedResult = new CsvParsedRowResult()
                    {
                        RowNumber = csv.Context.Row
                    };

                    // The flag was set during this Read, so the message carries the raw bad field
                    // from this row.
                    if (currentRecordIsBad)
                    {
                        currentRecordIsBad = false;
                        parsedResult.ErrorMessage = ClientResourceManagerUtility.GetFormattedLocalizedString("ImportCsvMessage_SyntaxError", culture, errorMessage);
                    }
                    else if (csv.Context.Record.Length != csv.Context.HeaderRecord.Length)
                    {
                        currentRecordIsBad = false;
                        // The message gets the row's field count first and the header's second,
                        // for example 4 and 6.
                        parsedResult.ErrorMessage = string.Format(culture.FormatCultureInfo, ClientResourceManagerUtility.GetLocalizedString("ImportCsvMessage_IncorrectRowColumnCount", culture),
                            csv.Context.Record.Length, csv.Context.HeaderRecord.Length);
                    } else if(currentRecordIsBad == false) {

                        // Only rows that pass both checks get a CsvSermon; rows with errors leave
                        // it null.
                        parsedResult.CsvSermon = csv.GetRecord<CsvSermonDto>();

                        // Occasions is set only when the header has occasion groups; each group
                        // gives at most one occasion, in group order.
                        if (occasionGroups.Count > 0)
                        {
                            List<CsvSermonOccasionDto> occasions = new List<CsvSermonOccasionDto>();

                            foreach (OccasionColumnGroup group in occasionGroups)
                            {
                                CsvSermonOccasionDto occ = new CsvSermonOccasionDto();
                                if (!group.DateCol.IsNullOrEmpty())
                                {
                                    // The stored column names are already lowered and trimmed, so
                                    // they match the prepared headers.
                                    occ.OccasionDate = csv.GetField(group.DateCol);
                                }
                                if (!group.VenueCol.IsNullOrEmpty())
                                {
                                    occ.OccasionVenue = csv.GetField(group.VenueCol);
                                }
                                if (!group.ServiceCol.IsNullOrEmpty())
                                {
                                    occ.OccasionService = csv.GetField(group.ServiceCol);
                                }

                                // A group whose fields are all empty in this row is skipped, so a
                                // row can yield fewer occasions than there are groups, or none.
                                if (!occ.OccasionDate.IsNullOrEmpty() || !occ.OccasionService.IsNullOrEmpty() || !occ.OccasionVenue.IsNullOrEmpty())
                                {
                                    occasions.Add(occ);
                                }

                            }
                            parsedResult.CsvSermon.Occasions = occasions.AsReadOnlyList();
                        }

                    }

                    rowResults.Add(parsedResult);

                }
            }

            // Reached only when the header passed, so every result without a HeaderErrorMessage
            // has non-null RowResults.
            results.RowResults = rowResults.AsReadOnlyList();

            return results;
        }

        /// <summary>
        /// Each public property is read as a string and written to a new copy trimmed and lowered
        /// with the culture; a null value stays null.
        /// </summary>
        private static ImportCsvLocalizedHeaderDto TrimAndLowerCaseHeader(ImportCsvLocalizedHeaderDto header, Culture culture)
        {
            ImportCsvLocalizedHeaderDto trimmedHeader = new ImportCsvLocalizedHeaderDto();

            var headerProps = typeof(ImportCsvLocalizedHeaderDto).GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);

            foreach (var headerProp in headerProps)
            {
                string val = headerProp.GetValue(header) as string;

                headerProp.SetValue(trimmedHeader, val?.Trim().ToLower(culture.FormatCultureInfo));
            }

            return trimmedHeader;
        }

        /// <summary>
        /// Groups occasion columns by the text left once the date, venue or service label is
        /// removed, so "date 2" and "venue 2" share group "2", while a plain "date" goes into group
        /// "".
        /// </summary>
        private static List<OccasionColumnGroup> GetOccasionGroups(ImportCsvLocalizedHeaderDto validHeader, string[] headerColumns, Culture culture)
        {
            Dictionary<string, OccasionColumnGroup> occasionGroups = new Dictionary<string, OccasionColumnGroup>();

            foreach (string col in headerColumns)
            {
                string lowerCol = col.Trim().ToLower(culture.FormatCultureInfo);

                // A column is tested against the date label first, then venue, then service, so it
                // joins only one kind; a later column with the same kind and group id replaces the
                // earlier name.
                if (lowerCol.StartsWith(validHeader.Date, true, culture.FormatCultureInfo))
                {
                    var groupId = lowerCol.Replace(validHeader.Date, "").Trim();
                    if (!occasionGroups.ContainsKey(groupId))
                    {
                        occasionGroups[groupId] = new OccasionColumnGroup();
                    }

                    occasionGroups[groupId].DateCol = lowerCol;
                }
                else if (lowerCol.StartsWith(validHeader.Venue, true, culture.FormatCultureInfo))
                {
                    var groupId = lowerCol.Replace(validHeader.Venue, "").Trim();
                    if (!occasionGroups.ContainsKey(groupId))
                    {
                        occasionGroups[groupId] = new OccasionColumnGroup();
                    }

                    occasionGroups[groupId].VenueCol = lowerCol;
                }
                else if (lowerCol.StartsWith(validHeader.Service, true, culture.FormatCultureInfo))
                {
                    var groupId = lowerCol.Replace(validHeader.Service, "").Trim();
                    if (!occasionGroups.ContainsKey(groupId))
                    {
                        occasionGroups[groupId] = new OccasionColumnGroup();
                    }
                    occasionGroups[groupId].ServiceCol = lowerCol;
                }
            }

            // Sorting by key length and then by text puts "" first and "2" before "10", so plain
            // numbers keep numeric order.
            return occasionGroups.OrderBy(x => x.Key.Length).ThenBy(x => x.Key).Select(x => x.Value).ToList();
        }

        /// <summary>
        /// Holds the lowered header names for one occasion; a null name means the group has no
        /// column of that kind.
        /// </summary>
        private class OccasionColumnGroup
        {

            public string DateCol { get; set; }

            public string VenueCol { get; set; }

            public string ServiceCol { get; set; }
        }

    }
}
