/*
 * Holds heading fields that travel beside DocumentHeadingDto: occasions, media data, auto-publish,
 * language, notebook, template flag, lectionary, exports and a list of service item mappings.
 * Every one of these except MediaData and the mappings list also appears on DocumentHeadingDto
 * with the same type.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json.Linq;

namespace Lorvinix.SermonWriterApi.Client.Sync.Dtos
{
	[SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "Code is generated.")]
	[SuppressMessage("Sonar", "S2385:Subclasses should not expose members with the same name", Justification = "Code is generated.")]
	[SuppressMessage("Microsoft.Maintainability", "CA1506:Avoid excessive class coupling", Justification = "Code is generated.")]
	[SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Code is generated.")]
	[SuppressMessage("Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Code is generated.")]
	public sealed class DocumentHeadingExtraDto
	{
		public ReadOnlyCollection<OccasionInfoDto> Occasions { get; set; }

		/// <summary>
		/// MediaData is an untyped JObject, so its shape is not checked when it is deserialized and
		/// its fields are read by key.
		/// </summary>
		public JObject MediaData { get; set; }

		public AutoPublishDto AutoPublish { get; set; }

		public string Language { get; set; }

		public string NotebookId { get; set; }

		public bool? IsTemplate { get; set; }

		public LectionaryInfoDto LectionaryInfo { get; set; }

		public ReadOnlyCollection<ExportInfoDto> Exports { get; set; }

		/// <summary>
		/// The mappings list reuses the ExportInfoDto shape instead of a type of its own.
		/// </summary>
		public ReadOnlyCollection<ExportInfoDto> ProclaimServiceItemMappings { get; set; }
	}
}
