/*
 * Carries a single string id returned for a submission of items.
 */
using System.Diagnostics.CodeAnalysis;

namespace Lorvinix.SermonWriterApi.Client.Sync.Dtos
{
	[SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "Code is generated.")]
	[SuppressMessage("Sonar", "S2385:Subclasses should not expose members with the same name", Justification = "Code is generated.")]
	[SuppressMessage("Microsoft.Maintainability", "CA1506:Avoid excessive class coupling", Justification = "Code is generated.")]
	[SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Code is generated.")]
	[SuppressMessage("Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Code is generated.")]
	public sealed class SubmitItemsResponseDto
	{
		/// <summary>
		/// The only field. Being a string, it is null when absent.
		/// </summary>
		public string UploadId { get; set; }
	}
}
