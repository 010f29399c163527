/*
 * Converts BlockKind to and from its wire string, which is the member name with a lowercased first
 * letter (BulletedList gives "bulletedList"). Unknown has no string, so mapping it gives null.
 * Lookups are case-sensitive, so "Normal" is not valid.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lorvinix.SermonWriterApi.Client
{
    public static class BlockKindMapper
    {
        public static string Map(BlockKind kind) => s_strings.GetValueOrDefault(kind);

        /// <summary>
        /// Maps a wire string to its kind; an unknown string gives <see cref="BlockKind.Unknown"/>.
        /// </summary>
        public static BlockKind Map(string kind) => s_kinds.GetValueOrDefault(kind ?? "");

        public static bool IsValidBlockKind(string kind) => kind != null && s_kinds.ContainsKey(kind);

        private static readonly Dictionary<BlockKind, string> s_strings = Enum.GetValues<BlockKind>().Where(x => x != BlockKind.Unknown)
            .ToDictionary(x => x, x => char.ToLowerInvariant(x.ToString()[0]) + x.ToString().Substring(1));
        /// <summary>
        /// Must stay declared below s_strings because static initializers run in text order.
        /// </summary>
        private static readonly Dictionary<string, BlockKind> s_kinds = s_strings.ToDictionary(x => x.Value, x => x.Key);
    }
}
