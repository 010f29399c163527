/*
 * Reports one failed sync item with its id, a message, an error code and free-form details.
 * Message and ErrorCode map to the short JSON names msg and code rather than their property names.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lorvinix.SermonWriterApi.Client.Sync.Dtos
{
	[SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "Code is generated.")]
	[SuppressMessage("Sonar", "S2385:Subclasses should not expose members with the same name", Justification = "Code is generated.")]
	[SuppressMessage("Microsoft.Maintainability", "CA1506:Avoid excessive class coupling", Justification = "Code is generated.")]
	[SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Code is generated.")]
	[SuppressMessage("Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Code is generated.")]
	public sealed class ErrorItemDto
	{
		public string Id { get; set; }

		[JsonProperty("msg")]
		public string Message { get; set; }

		[JsonProperty("code")]
		public string ErrorCode { get; set; }

		/// <summary>
		/// Details is a JToken, so it may hold an object, an array or a single value.
		/// </summary>
		public JToken Details { get; set; }
	}
}
