/*
 * Holds a date, an author id and name, and an active flag used for publishing.
 */
namespace Lorvinix.SermonWriterApi.Client.Sync.Dtos
{
	using System;
	using Newtonsoft.Json;

	public sealed class AutoPublishDto
	{
		/// <summary>
		/// The date is read and written through a custom converter instead of Json.NET's default
		/// date handling.
		/// </summary>
		[JsonConverter(typeof(IsoDateTimeUtcWithReadDateOnlyJsonConverter))]
		public DateTime Date { get; set; }

		public int AuthorId { get; set; }

		public string AuthorName { get; set; }

		public bool Active { get; set; }
	}
}
