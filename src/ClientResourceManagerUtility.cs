/*
 * Looks up strings in the client resource table for a given Culture, optionally formatting them,
 * and throws when a key has no string.
 */
using System;
using System.Text;
using Libronix.Globalization;
using Libronix.Utility;
using Lorvinix.SermonWriterApi.Client.LocalizedResources;

namespace Lorvinix.SermonWriterApi.Client
{
    public static class ClientResourceManagerUtility
    {
        public static string GetLocalizedString(string resourceKey, Culture culture)
        {
            // The lookup uses the culture's ResourceCultureInfo, and a missing key yields null,
            // which the next line turns into an InvalidOperationException naming the key.
            var result = Resources.ResourceManager.GetString(resourceKey, culture.ResourceCultureInfo);
            return result ?? throw new InvalidOperationException($"Could not find localized string for {resourceKey}");
        }

        public static string GetFormattedLocalizedString(string resourceKey, Culture culture, params object[] args)
        {
            // Formatting uses FormatCultureInfo rather than the lookup culture, so numbers and
            // dates follow the format culture.
            return string.Format(culture.FormatCultureInfo, GetLocalizedString(resourceKey, culture), args);
        }
    }
}
