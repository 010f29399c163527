/*
 * Immutable record of one export: its kind, id and date, plus a Proclaim service item mapping
 * string. SermonWriterExportKindMapper converts the kind to and from its wire string.
 */
using System;

namespace Lorvinix.SermonWriterApi.Client
{
	public sealed class ExportInfo
	{
		public ExportInfo(SermonWriterExportKind kind, string id, DateTime date, string proclaimServiceItemMapping)
		{
			Kind = kind;
			Id = id;
			Date = date;
			ProclaimServiceItemMapping = proclaimServiceItemMapping;
		}

		public SermonWriterExportKind Kind { get; }
		public string Id { get; }
		public DateTime Date { get; }
		public string ProclaimServiceItemMapping { get; }
	}
}
