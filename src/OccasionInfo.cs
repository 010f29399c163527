/*
 * Immutable occasion: an optional date plus venue and service strings.
 */
using System;

namespace Lorvinix.SermonWriterApi.Client
{
	public sealed class OccasionInfo
	{
		public OccasionInfo(DateTime? date, string venue, string service)
		{
			Date = date;
			Venue = venue;
			Service = service;
		}

		public DateTime? Date { get; }
		public string Venue { get; }
		public string Service { get; }
	}
}
