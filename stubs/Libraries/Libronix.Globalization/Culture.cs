// Stand-in for Libronix.Globalization.Culture: the cultures for formatting and for resources, with the culture's comparer and language.
using System;
using System.Globalization;

namespace Libronix.Globalization
{
	public sealed class Culture
	{
		public Culture(string name)
			: this(CultureInfo.GetCultureInfo(name), CultureInfo.GetCultureInfo(name))
		{
		}

		Culture(CultureInfo formatCultureInfo, CultureInfo resourceCultureInfo)
		{
			FormatCultureInfo = formatCultureInfo;
			ResourceCultureInfo = resourceCultureInfo;
			StringComparerIgnoreCase = StringComparer.Create(formatCultureInfo, true);
		}

		public static Culture Current => new Culture(CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture);

		public CultureInfo FormatCultureInfo { get; }
		public CultureInfo ResourceCultureInfo { get; }
		public StringComparer StringComparerIgnoreCase { get; }
		public string LanguageName => ResourceCultureInfo.TwoLetterISOLanguageName;
	}
}
