// Stand-in for Libronix.Utility.Color32: a 32-bit ARGB color.
using System;

namespace Libronix.Utility
{
	public readonly struct Color32 : IEquatable<Color32>
	{
		Color32(uint argb) => m_argb = argb;

		public static Color32 FromRgb(byte r, byte g, byte b) => FromArgb(255, r, g, b);

		public static Color32 FromArgb(byte a, byte r, byte g, byte b) => new Color32((uint) (a << 24 | r << 16 | g << 8 | b));

		public byte A => (byte) (m_argb >> 24);
		public byte R => (byte) (m_argb >> 16);
		public byte G => (byte) (m_argb >> 8);
		public byte B => (byte) m_argb;

		public bool Equals(Color32 other) => m_argb == other.m_argb;
		public override bool Equals(object obj) => obj is Color32 other && Equals(other);
		public override int GetHashCode() => (int) m_argb;
		public static bool operator ==(Color32 left, Color32 right) => left.Equals(right);
		public static bool operator !=(Color32 left, Color32 right) => !left.Equals(right);

		readonly uint m_argb;
	}
}
