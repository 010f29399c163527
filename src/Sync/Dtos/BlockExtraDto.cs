/*
 * Holds extra block data: illustration text, media entries, passage options, and editable passage
 * and clipping data.
 */
namespace Lorvinix.SermonWriterApi.Client.Sync.Dtos
{
	using System.Collections.ObjectModel;
	using Newtonsoft.Json.Linq;
	
	public sealed class BlockExtraDto
	{
		public string Illustration { get; set; }

		/// <summary>
		/// Each media entry stays an untyped JObject, so code reads its fields by key rather than
		/// through a typed model.
		/// </summary>
		public ReadOnlyCollection<JObject> MediaData { get; set; }

		public PassageOptionsDto PassageOptions { get; set; }

		public EditablePassageDto EditablePassage { get; set; }

		public EditableClippingDto EditableClipping { get; set; }

	}
}
