/*
 * Converts SermonWriterExportKind to and from its wire string, which is the member name with a
 * lowercased first letter (SoundFaith gives "soundFaith"). Unknown has no string, so mapping it
 * gives null. Lookups are case-sensitive, so "Proclaim" is not valid and maps to Unknown.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lorvinix.SermonWriterApi.Client
{
    public static class SermonWriterExportKindMapper
    {
        public static string Map(SermonWriterExportKind kind) => s_strings.GetValueOrDefault(kind);

        /// <summary>
        /// Maps a wire string to its kind; an unknown string gives <see cref="SermonWriterExportKind.Unknown"/>.
        /// </summary>
        public static SermonWriterExportKind Map(string kind) => s_kinds.GetValueOrDefault(kind ?? "");

        public static bool IsValidExportKind(string kind) => kind != null && s_kinds.ContainsKey(kind);

        private static readonly Dictionary<SermonWriterExportKind, string> s_strings = Enum.GetValues<SermonWriterExportKind>().Where(x => x != SermonWriterExportKind.Unknown)
            .ToDictionary(x => x, x => char.ToLowerInvariant(x.ToString()[0]) + x.ToString().Substring(1));
        /// <summary>
        /// Built from s_strings, so it must stay declared after it: static initializers run in text
        /// order, and s_strings would otherwise still be null.
        /// </summary>
        private static readonly Dictionary<string, SermonWriterExportKind> s_kinds = s_strings.ToDictionary(x => x.Value, x => x.Key);
    }
}
