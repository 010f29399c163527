/*
 * Describes one content block: a kind string, display flags, indent, text content and style,
 * passage and clipping data in editable and plain forms, a rank and slide groups.
 */
namespace Lorvinix.SermonWriterApi.Client.Sync.Dtos
{
	using System.Collections.ObjectModel;
	using Newtonsoft.Json.Linq;

	public sealed class BlockDto
	{
		public string Kind { get; set; }

		/// <summary>
		/// These flags are nullable, so a JSON value that is absent or null stays distinct from
		/// false.
		/// </summary>
		public bool? Question { get; set; }

		public bool? Handout { get; set; }

		public bool? NeedsSlides { get; set; }

		public int Indent { get; set; }

		public string Content { get; set; }

		public string Style { get; set; }

		public EditablePassageDto EditablePassage { get; set; }

		public EditableClippingDto EditableClipping { get; set; }

		public PassageDto Passage { get; set; }

		public ClippingDto Clipping { get; set; }

		/// <summary>
		/// The rank is nullable, so a block can arrive without one.
		/// </summary>
		public long? Rank { get; set; }

		public ReadOnlyCollection<SlideGroupDto> SlideGroups { get; set; }

		public int UIVersion { get; set; }
	}
}
