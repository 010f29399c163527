/*
 * Integer limits, one public constant per CSV import field, with no state or methods. Because they
 * are compile-time constants, callers compare field lengths against them directly.
 */
namespace Lorvinix.SermonWriterApi.Client.Import
{
	public sealed class ImportCsvMaxFieldLengths
	{
		public const int Title = 490;
		public const int Audiences = 65000;
		public const int Author = 100;
		public const int Description = 65000;
		public const int LectionaryDay = 500;
		public const int LectionarySeason = 500;
		public const int LectionaryYear = 500;
		public const int Notes = 16000000;
		public const int OccasionVenue = 500;
		public const int OccasionService = 500;
		public const int Series = 500;
		public const int ReferenceTags = 32000;
		public const int TopicTags = 32000;
	}
}
