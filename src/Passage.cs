/*
 * Immutable passage: the source resource, a reference string not checked against
 * MaxReferenceLength, and display options.
 */
namespace Lorvinix.SermonWriterApi.Client
{
	public sealed class Passage
	{
		public const int MaxReferenceLength = 500;

		public Passage(ResourceInfo resource, string reference, PassageOptions options)
		{
			Resource = resource;
			Reference = reference;
			Options = options;
		}

		public ResourceInfo Resource { get; }
		public string Reference { get; }
		public PassageOptions Options { get; }
	}
}
