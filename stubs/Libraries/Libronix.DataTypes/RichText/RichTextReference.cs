// Stand-in for Libronix.DataTypes.RichText.RichTextReference: a rich text container linking its content to a reference.
using Libronix.RichText;

namespace Libronix.DataTypes.RichText
{
	public sealed class RichTextReference : RichTextContent
	{
		public bool IsLink { get; set; }
		public DataTypeReference Reference { get; set; }
	}
}
