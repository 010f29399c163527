// Stand-in for Libronix.Globalization.Language: a language known by its full name (e.g. "en-US").
using System;

namespace Libronix.Globalization
{
	public sealed class Language
	{
		public Language(string fullName) => FullName = fullName ?? throw new ArgumentNullException(nameof(fullName));

		public string FullName { get; }
	}
}
