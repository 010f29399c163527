/*
 * Kinds of message a CSV import can report.
 */
namespace Lorvinix.SermonWriterApi.Client.Import
{
	public enum ImportCsvMessageKind
	{
		Error,
		SkippedDuplicate,
		Warning,
	}
}
