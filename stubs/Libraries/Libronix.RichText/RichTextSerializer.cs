// Stand-in for Libronix.RichText.RichTextSerializer: reads rich text from the XML form below, or as plain text.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Libronix.DataTypes;
using Libronix.DataTypes.RichText;
using Libronix.Globalization;
using Libronix.Utility;

namespace Libronix.RichText
{
	/// <summary>
	/// XML form: a &lt;RichText&gt; root holding elements named after the element classes without "RichText"
	/// (Paragraph, Span, Run, Tab, List, ListItem, Footnote, Reference); nesting gives each container its end element.
	/// Attributes set the like-named properties: bools "true"/"false", numbers invariant, enums by name, colors "#AARRGGBB",
	/// Margin its left width, Language its full name, Reference a saved reference. A run's text is its Text attribute or its content.
	/// </summary>
	public sealed class RichTextSerializer
	{
		public static RichTextSerializer Default { get; } = new RichTextSerializer();

		public ReadOnlyCollection<RichTextElement> ReadRichTextFromXml(string xml) => ReadRichTextFromXml(xml, RichTextUnsupportedReadBehavior.Throw);

		public ReadOnlyCollection<RichTextElement> ReadRichTextFromXml(string xml, RichTextUnsupportedReadBehavior behavior)
		{
			var elements = new List<RichTextElement>();
			try
			{
				var root = XElement.Parse(xml, LoadOptions.PreserveWhitespace);
				if (root.Name != "RichText" || root.HasAttributes)
					throw new FormatException("The root element must be a plain <RichText>.");
				ReadContents(root, elements);
			}
			catch (Exception exception) when (exception is XmlException || exception is FormatException || exception is ArgumentException)
			{
				if (behavior != RichTextUnsupportedReadBehavior.ReadAsPlainText)
					throw new FormatException("Not rich text XML: " + exception.Message, exception);
				elements = [new RichTextParagraph(), new RichTextRun { Text = xml }, new RichTextEndElement()];
			}
			return elements.AsReadOnly();
		}

		static void ReadContents(XElement parent, List<RichTextElement> elements)
		{
			foreach (var node in parent.Nodes())
			{
				if (node is XElement child)
					ReadElement(child, elements);
				else if (node is XText text && !string.IsNullOrWhiteSpace(text.Value))
					throw new FormatException("Text must be in a <Run>: " + text.Value);
			}
		}

		static void ReadElement(XElement xElement, List<RichTextElement> elements)
		{
			var type = s_elementTypes.FirstOrDefault(x => xElement.Name == x.Name.Substring(8)) ?? throw new FormatException("Unknown element: " + xElement.Name);
			var element = (RichTextElement) Activator.CreateInstance(type);
			foreach (var attribute in xElement.Attributes())
			{
				var property = type.GetProperty(attribute.Name.ToString());
				if (property?.SetMethod == null)
					throw new FormatException(StringUtility.FormatInvariant("Unknown attribute {0} on {1}.", attribute.Name, xElement.Name));
				property.SetValue(element, ReadValue(property.PropertyType, attribute.Value));
			}
			elements.Add(element);
			if (element.IsContainer)
			{
				ReadContents(xElement, elements);
				elements.Add(new RichTextEndElement());
			}
			else if (xElement.HasElements)
			{
				throw new FormatException("Element cannot contain elements: " + xElement.Name);
			}
			else if (element is RichTextRun { Text: null } run)
			{
				run.Text = xElement.Value;
			}
		}

		static object ReadValue(Type type, string value)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			if (type == typeof(string))
				return value;
			if (type == typeof(bool))
				return XmlConvert.ToBoolean(value);
			if (type == typeof(double))
				return XmlConvert.ToDouble(value);
			if (type.IsEnum)
				return Enum.Parse(type, value);
			if (type == typeof(RichTextFrameThickness))
				return new RichTextFrameThickness(XmlConvert.ToDouble(value));
			if (type == typeof(Language))
				return new Language(value);
			if (type == typeof(DataTypeReference))
				return DataTypeUtility.TryLoadReference(value) ?? throw new FormatException("Unreadable reference: " + value);
			if (type == typeof(Color32) && value.Length == 9 && value[0] == '#')
			{
				uint argb = uint.Parse(value.AsSpan(1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
				return Color32.FromArgb((byte) (argb >> 24), (byte) (argb >> 16), (byte) (argb >> 8), (byte) argb);
			}
			throw new FormatException(StringUtility.FormatInvariant("Unreadable {0}: {1}", type.Name, value));
		}

		static readonly Type[] s_elementTypes =
		[
			typeof(RichTextParagraph), typeof(RichTextSpan), typeof(RichTextRun), typeof(RichTextTab), typeof(RichTextList),
			typeof(RichTextListItem), typeof(RichTextFootnote), typeof(RichTextReference),
		];
	}

	public enum RichTextUnsupportedReadBehavior
	{
		Throw,
		ReadAsPlainText,
	}
}
