/*
 * Translates between the server's string response codes and SermonWriterResponseCode values in
 * both directions, using two read-only tables that the static constructor fills before either Map
 * overload runs.
 */
using Libronix.Utility;

using System.Collections.Generic;
using System.Linq;

namespace Lorvinix.SermonWriterApi.Client
{
   internal static class SermonWriterResponseCodeMapper
   {
      public static SermonWriterResponseCode Map(string code)
      {
         // A null code is looked up as the empty string, which has no entry, instead of being
         // passed as a key.
         return s_mappings.GetValueOrDefault(code ?? "");
      }

      public static string Map(SermonWriterResponseCode code)
      {
         return s_reverseMappings.GetValueOrDefault(code);
      }

      static SermonWriterResponseCodeMapper()
      {
         s_mappings = new Dictionary<string, SermonWriterResponseCode>()
         {
            { "maintenance", SermonWriterResponseCode.Maintenance },
            { "busy", SermonWriterResponseCode.Busy },
            { "wrongServerId", SermonWriterResponseCode.WrongServer },
            { "other", SermonWriterResponseCode.Other },
         }.AsReadOnly();
         // The reverse table inverts the forward one, so each enum value may appear there only
         // once; a duplicate would make ToDictionary throw during type initialization.
         s_reverseMappings = s_mappings.ToDictionary(x => x.Value, x => x.Key).AsReadOnly();
      }

      private static readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, SermonWriterResponseCode> s_mappings;
      private static readonly System.Collections.ObjectModel.ReadOnlyDictionary<SermonWriterResponseCode, string> s_reverseMappings;
   }
}
