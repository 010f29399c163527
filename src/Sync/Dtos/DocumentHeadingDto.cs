/*
 * Carries the heading of a synced document: title, author, church, series, date, tags, audience,
 * notes, slide group, lectionary, exports, occasions and auto-publish settings. It is a plain
 * property bag with no behavior. Nothing enforces non-null values, so any reference or nullable
 * property may be null after deserialization. Collections cannot be changed through their
 * read-only wrappers.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using Libronix.Utility.Json.Converters;
using Newtonsoft.Json;

namespace Lorvinix.SermonWriterApi.Client.Sync.Dtos
{
	[SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "Code is generated.")]
	[SuppressMessage("Sonar", "S2385:Subclasses should not expose members with the same name", Justification = "Code is generated.")]
	[SuppressMessage("Microsoft.Maintainability", "CA1506:Avoid excessive class coupling", Justification = "Code is generated.")]
	[SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Code is generated.")]
	[SuppressMessage("Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Code is generated.")]
	public sealed class DocumentHeadingDto
	{
		public string Title { get; set; }

		public int? GroupId { get; set; }

		public string ExternalId { get; set; }

		public AuthorDto Author { get; set; }

		public ChurchDto Church { get; set; }

		public string Series { get; set; }

		/// <summary>
		/// Date is read and written through IsoDateOnlyJsonConverter instead of Newtonsoft's
		/// default DateTime handling, the same converter that OccasionInfoDto.Date uses.
		/// </summary>
		[JsonConverter(typeof(IsoDateOnlyJsonConverter))]
		public DateTime? Date { get; set; }

		public DocumentTagsDto Tags { get; set; }

		public ReadOnlyCollection<string> Audience { get; set; }

		public string Notes { get; set; }

		public string Description { get; set; }

		public HeadingSlideGroupDto SlideGroup { get; set; }

		public string NotebookId { get; set; }

		public bool? IsTemplate { get; set; }

		public LectionaryInfoDto LectionaryInfo { get; set; }

		public ReadOnlyCollection<ExportInfoDto> Exports { get; set; }

		public ReadOnlyCollection<OccasionInfoDto> Occasions { get; set; }

		public AutoPublishDto AutoPublish { get; set; }

		public string Language { get; set; }

		/// <summary>
		/// UIVersion is a non-nullable int, so it reads as 0 when it is never set, unlike the
		/// nullable GroupId and IsTemplate.
		/// </summary>
		public int UIVersion { get; set; }
	}
}
