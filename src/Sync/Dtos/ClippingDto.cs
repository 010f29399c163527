/*
 * Describes a clipping by its resource info, text range and position strings, and a title.
 */
namespace Lorvinix.SermonWriterApi.Client.Sync.Dtos
{
	public sealed class ClippingDto
	{
		public ResourceInfoDto Resource { get; set; }

		public string TextRange { get; set; }

		public string Position { get; set; }

		public string Title { get; set; }
	}
}
