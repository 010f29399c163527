// Stand-in for Libronix.RichText's element types: a flat stream in which each container is closed by a RichTextEndElement.
using Libronix.Globalization;
using Libronix.Utility;

namespace Libronix.RichText
{
	public abstract class RichTextElement
	{
		// False for the leaves (runs, tabs) and for end elements.
		internal virtual bool IsContainer => true;
	}

	public sealed class RichTextEndElement : RichTextElement
	{
		internal override bool IsContainer => false;
	}

	public abstract class RichTextContent : RichTextElement
	{
		public Language Language { get; set; }
		public bool? FontBold { get; set; }
		public bool? FontItalic { get; set; }
		public bool? HasUnderline { get; set; }
		public RichTextFontCapitals? FontCapitals { get; set; }
		public RichTextFontVariant? FontVariant { get; set; }
		public string NamedStyle { get; set; }
		public double? FontSize { get; set; }
		public Color32? BackgroundColor { get; set; }
		public Color32? FontColor { get; set; }
	}

	public sealed class RichTextRun : RichTextContent
	{
		public string Text { get; set; }
		internal override bool IsContainer => false;
	}

	public sealed class RichTextTab : RichTextContent
	{
		internal override bool IsContainer => false;
	}

	public sealed class RichTextSpan : RichTextContent
	{
	}

	public sealed class RichTextParagraph : RichTextContent
	{
		public RichTextFrameThickness Margin { get; set; }
	}

	public sealed class RichTextFrameThickness
	{
		public RichTextFrameThickness(double left) => Left = left;
		public double Left { get; }
	}

	public sealed class RichTextList : RichTextContent
	{
		public RichTextListKind Kind { get; set; }
	}

	public sealed class RichTextListItem : RichTextContent
	{
	}

	public sealed class RichTextFootnote : RichTextContent
	{
		public bool? IsCitation { get; set; }
	}

	public enum RichTextListKind
	{
		Bulleted,
		Ordered,
	}

	public enum RichTextFontCapitals
	{
		Unspecified,
		AllCaps,
		AllSmallCaps,
		SmallCaps,
	}

	public enum RichTextFontVariant
	{
		Unspecified,
		Superscript,
		Subscript,
	}
}
