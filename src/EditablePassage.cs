/*
 * Immutable passage with a resource and reference string, a nullable label-block flag, a group id
 * and a nullable one-verse-per-slide flag; unlike Passage, it has no PassageOptions. The
 * constructor does not check the length limits.
 */
namespace Lorvinix.SermonWriterApi.Client
{
	public sealed class EditablePassage
	{
		public const int MaxReferenceLength = 500;
		public const int MaxGroupIdLength = 100;

		public EditablePassage(ResourceInfo resource, string reference, bool? isLabelBlock, string groupId, bool? oneVersePerSlide)
		{
			Resource = resource;
			Reference = reference;
			IsLabelBlock = isLabelBlock;
			GroupId = groupId;
			OneVersePerSlide = oneVersePerSlide;
		}

		public ResourceInfo Resource { get; }
		public string Reference { get; }
		public bool? IsLabelBlock { get; }
		public string GroupId { get; }
		public bool? OneVersePerSlide { get; }
	}
}
