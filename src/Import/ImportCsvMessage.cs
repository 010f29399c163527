/*
 * Describes one import outcome (an error, a skipped duplicate or a warning) with an optional row
 * number. It turns that outcome into localized text by choosing a resource from Kind and filling
 * in MessageContents.
 */
using System;
using Libronix.Globalization;
using Lorvinix.SermonWriterApi.Client.LocalizedResources;

namespace Lorvinix.SermonWriterApi.Client.Import
{
	public class ImportCsvMessage
	{
		public ImportCsvMessageKind Kind { get; set; }

		public string MessageContents { get; set; }

		public int? RowNumber { get; set; }

		public string ToDisplayString(Culture culture)
		{
			string resourceId;
			switch (Kind)
			{
				case ImportCsvMessageKind.Error:
					resourceId = nameof(Resources.ImportCsvMessageKind_Error);
					break;
				case ImportCsvMessageKind.SkippedDuplicate:
					resourceId = nameof(Resources.ImportCsvMessageKind_SkippedDuplicate);
					break;
				case ImportCsvMessageKind.Warning:
					resourceId = nameof(Resources.ImportCsvMessageKind_Warning);
					break;
				default:
					// Any Kind other than the three handled values throws, rather than producing
					// text with no label.
					throw new ArgumentOutOfRangeException(nameof(Kind), Kind, null);
			}

			var message = string.Format(culture.FormatCultureInfo,
				ClientResourceManagerUtility.GetLocalizedString(resourceId, culture), MessageContents);
			// When a row number is present, the already formatted message is passed as the second
			// argument to the row-number resource, after RowNumber.
			if (RowNumber.HasValue)
			{
				message = ClientResourceManagerUtility.GetFormattedLocalizedString(nameof(Resources.ImportCsvMessageWithRowNumber),
					culture, RowNumber, message);
			}
			return message;
		}
	}
}
