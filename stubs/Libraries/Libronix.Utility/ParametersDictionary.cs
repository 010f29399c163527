// Stand-in for Libronix.Utility.ParametersDictionary: reads and writes "Name;Key=Value;Key2=Value2" (name under key ""; '\' escapes '\', ';' and '=').
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace Libronix.Utility
{
	public sealed class ParametersDictionary : ReadOnlyDictionary<string, string>
	{
		public ParametersDictionary(string parameters)
			: base(new OrderedDictionary<string, string>(StringComparer.Ordinal))
		{
			string key = null;
			var current = new StringBuilder();
			for (int index = 0; index <= parameters.Length; index++)
			{
				char ch = index < parameters.Length ? parameters[index] : ';';
				if (ch == '\\' && index + 1 < parameters.Length)
				{
					current.Append(parameters[++index]);
				}
				else if (ch == '=' && key == null)
				{
					key = current.ToString();
					current.Clear();
				}
				else if (ch == ';')
				{
					Dictionary[key ?? ""] = current.ToString();
					key = null;
					current.Clear();
				}
				else
				{
					current.Append(ch);
				}
			}
		}

		public ParametersDictionary(string name, params string[] keyValuePairs)
			: base(new OrderedDictionary<string, string>(StringComparer.Ordinal))
		{
			if (keyValuePairs.Length % 2 != 0)
				throw new ArgumentException("Keys and values must come in pairs.", nameof(keyValuePairs));
			if (name != null)
				Dictionary.Add("", name);
			for (int index = 0; index < keyValuePairs.Length; index += 2)
			{
				if (keyValuePairs[index + 1] != null)
					Dictionary.Add(keyValuePairs[index], keyValuePairs[index + 1]);
			}
		}

		public new string this[string key] => TryGetValue(key, out string value) ? value : null;

		public override string ToString() => string.Join(";", this.Select(x => x.Key.Length == 0 ? Escape(x.Value) : Escape(x.Key) + "=" + Escape(x.Value)));

		static string Escape(string text) => text.Replace("\\", "\\\\").Replace(";", "\\;").Replace("=", "\\=");
	}
}
