/*
 * Immutable lectionary record: a resource id, a reference, and the lectionary day, season and
 * year, all strings stored as given without checks.
 */
namespace Lorvinix.SermonWriterApi.Client
{
	public sealed class LectionaryInfo
	{
		public LectionaryInfo(string resourceId, string reference, string lectionaryDay, string lectionarySeason, string lectionaryYear)
		{
			ResourceId = resourceId;
			Reference = reference;
			LectionaryDay = lectionaryDay;
			LectionarySeason = lectionarySeason;
			LectionaryYear = lectionaryYear;
		}

		public string ResourceId { get; }
		public string Reference { get; }
		public string LectionaryDay { get; }
		public string LectionarySeason { get; }
		public string LectionaryYear { get; }
	}
}
